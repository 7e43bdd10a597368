// Stand-in for the Zendesk Unity SDK (Zendesk.UI.ZendeskMain and the support request models):
// prints the support request it would send, then answers that it was created.
using System;
using System.Collections.Generic;
using System.Linq;
using Sdks;
using UnityEngine;
using Zendesk.Internal.Models.Common;
using Zendesk.Internal.Models.Support;

namespace Zendesk.UI
{
    public class ZendeskMain : MonoBehaviour
    {
        public string zendeskUrl;
        public string appId;
        public string clientId;

        private ZendeskSupportProvider _supportProvider;

        public ZendeskSupportProvider supportProvider => _supportProvider ??= new ZendeskSupportProvider(this);

        public void SetAnonymousIdentity(string email, string name)
        {
            SdkConsole.Print("Zendesk", $"identity: {name} <{email}>");
        }
    }

    public class ZendeskSupportProvider
    {
        private readonly ZendeskMain _main;

        internal ZendeskSupportProvider(ZendeskMain main)
        {
            _main = main;
        }

        public void CreateRequest(Action<ZendeskResponse<RequestResponse>> callback, CreateRequestWrapper createRequestWrapper, List<string> attachments)
        {
            var request = createRequestWrapper.Request;
            SdkConsole.Print("Zendesk", $"request to {_main.zendeskUrl} from {request.Requester?.Name} <{request.Requester?.Email}>, "
                + $"subject: {request.Subject}, tags: [{string.Join(", ", request.Tags ?? Enumerable.Empty<string>())}]\n{request.Comment?.Body}");
            // Nothing is sent here and the answer always has IsError false, whatever the request
            // holds; the attachments argument is never read. The real provider reports server
            // errors through IsError.
            SdkConsole.Later(() => callback?.Invoke(new ZendeskResponse<RequestResponse>()));
        }
    }
}

namespace Zendesk.Internal.Models.Common
{
    public class ZendeskResponse<T>
    {
        public bool IsError { get; set; }
    }
}

namespace Zendesk.Internal.Models.Support
{
    public class CreateRequestWrapper
    {
        public CreateRequest Request { get; set; }
    }

    public class CreateRequest
    {
        public string Subject { get; set; }

        public Requester Requester { get; set; }

        public Comment Comment { get; set; }

        public List<CustomField> CustomFields { get; set; }

        public List<string> Tags { get; set; }
    }

    public class Requester
    {
        public string Name { get; set; }

        public string Email { get; set; }
    }

    public class Comment
    {
        public string Body { get; set; }
    }

    public class CustomField
    {
    }

    public class RequestResponse
    {
    }
}

namespace Zendesk.Internal.Models.HelpCenter
{
    // Only imported by the project's files (HelpPopupController); nothing of it is used.
    public class Article
    {
    }
}
