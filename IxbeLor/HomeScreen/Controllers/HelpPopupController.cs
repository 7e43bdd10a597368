/*
 * Collects a support request from the help popup and submits it to Zendesk. The view raises edit
 * and change events, and the handlers copy their values into three private strings. Show clears
 * those strings and logs a view event before the base class shows the view. On send, the fields
 * are validated and a message is built with account and device details appended. The requester is
 * set as an anonymous identity, and the request is sent with ResponseResult as its callback. Input
 * stays disabled from the send until the callback runs.
 */
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.HomeScreen.Views;
using IxbeLor.Managers;
using IxbeLor.User.Managers;

using UnityEngine;

using Zendesk.Internal.Models.Common;
using Zendesk.Internal.Models.HelpCenter;
using Zendesk.Internal.Models.Support;

namespace IxbeLor.HomeScreen.Controllers
{
    public class HelpPopupController : NavViewController<HelpPopupView, EmptyIntent>
    {
        /// <summary>
        /// Written only by the view event handlers below and reset to empty in Show, so values from
        /// an earlier opening of the popup never carry over.
        /// </summary>
        private string _emailText;
        private string _infoText;
        private string _categoryText;

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();

            View.EmailEndEdit += OnEmailEndEdit;
            View.InfoEndEdit += OnInfoEndEdit;
            View.SendButtonClicked += OnSendButtonClicked;
            View.CategoryValueChanged += OnOnCategoryValueChanged;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();

            View.EmailEndEdit -= OnEmailEndEdit;
            View.InfoEndEdit -= OnInfoEndEdit;
            View.SendButtonClicked -= OnSendButtonClicked;
            View.CategoryValueChanged -= OnOnCategoryValueChanged;
        }

        public override void Show(object intent)
        {
            MonoSingleton<Analytics>.Instance.LogEvent(
                "viewed",
                "help_center",
                "settings");

            _emailText = string.Empty;
            _infoText = string.Empty;
            _categoryText = string.Empty;
            base.Show(intent);
        }

        private void OnSendButtonClicked()
        {
            // Both checks run even when the first one fails, so the view can show the email and
            // info errors together. A null email is caught by IsNullOrWhiteSpace before Contains
            // runs. The email check is loose: "a@b." passes because it only needs an '@' and a '.'
            // anywhere, while "a@b" fails.
            bool allRequiredFieldsSet = true;
            if (_emailText == "" ||
                string.IsNullOrWhiteSpace(_emailText) ||
                !_emailText.Contains("@") ||
                !_emailText.Contains("."))
            {
                View.EnableEmailError();
                allRequiredFieldsSet = false;
            }

            if (_infoText == "" ||
                string.IsNullOrWhiteSpace(_infoText))
            {
                View.EnableInfoError();
                allRequiredFieldsSet = false;
            }

            if (allRequiredFieldsSet)
            {
                // Input is disabled before the request goes out, and ResponseResult turns it back
                // on whether the call fails or succeeds.
                View.SetInputState(false);

                // The Zendesk identity uses the typed email. Its name is the account user name
                // when user data is loaded, and otherwise falls back to the email.
                View.ZendeskMain.SetAnonymousIdentity(_emailText,
                LazySingleton<UserManager>.Instance.UserData?.UserName ?? _emailText);

                var messageText = _infoText;

                // Appends a separator and a diagnostic footer to the user's text. If user data is
                // not loaded, the labels are followed by nothing, since string concatenation
                // treats null as empty.
                messageText +=
                "\n_______________\n" +
                "\nUsername: " + LazySingleton<UserManager>.Instance.UserData?.UserName +
                "\nUID: " + LazySingleton<UserManager>.Instance.UserData?.UserId +
                "\nRegistration email: " + LazySingleton<UserManager>.Instance.UserData?.Email +
                "\nDevice: " + SystemInfo.deviceModel +
                "\nOS: " + SystemInfo.operatingSystem +
                "\nVersion: " + Application.version + "\n";

                // The requester name uses the same fallback as the identity above. An empty custom
                // field list and an empty string list are passed along with the request.
                var createRequestWrapper = CreateRequestWrapperObject(LazySingleton<UserManager>.Instance.UserData?.UserName ?? _emailText,
                    _emailText, messageText,
                    new System.Collections.Generic.List<CustomField>());
                View.ZendeskMain.supportProvider.CreateRequest(ResponseResult, createRequestWrapper,
                    new System.Collections.Generic.List<string>());
            }
        }

        /// <summary>
        /// Callback for CreateRequest. On a null or error response the error is logged and the
        /// popup stays open with its fields intact and input re-enabled. Only a successful response
        /// closes it.
        /// </summary>
        private void ResponseResult(ZendeskResponse<RequestResponse> body)
        {
            View.SetInputState(true);
            if (body == null || body.IsError)
            {
                Debug.LogError("Support request could not be created.");
                return;
            }
            Close();
        }

        /// <summary>
        /// Builds the Zendesk payload: the selected category becomes the subject, the message
        /// becomes the comment body, and tags start as an empty list. If no category was chosen,
        /// the subject is an empty string. Any exception is logged and rethrown, so it still
        /// reaches the send handler.
        /// </summary>
        private CreateRequestWrapper CreateRequestWrapperObject(string userName,
            string email,
            string message,
            System.Collections.Generic.List<CustomField> customFields = null)
        {
            try
            {
                var request = new CreateRequest()
                {
                    Requester = new Requester()
                    {
                        Name = userName,
                        Email = email
                    },
                    Comment = new Comment(),
                    CustomFields = customFields,
                };

                request.Comment.Body = message;
                request.Tags = new System.Collections.Generic.List<string>();

                request.Subject = _categoryText;

                return new CreateRequestWrapper()
                {
                    Request = request
                };
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.Message);
                throw;
            }
        }

        /// <summary>
        /// The category is updated on every value change, so the most recent selection is the one
        /// used as the subject.
        /// </summary>
        private void OnOnCategoryValueChanged(string inputValue)
        {
            _categoryText = inputValue;
        }

        private void OnEmailEndEdit(string inputValue)
        {
            _emailText = inputValue;
        }

        private void OnInfoEndEdit(string inputValue)
        {
            _infoText = inputValue;
        }
    }
}
