/*
 * Turns a finished UnityWebRequest into a ServerResponseMessage by mapping transport failures,
 * HTTP errors and service-reported errors onto internal error codes. The error is first set from
 * the raw response code and then refined by the request's result: connection error, protocol
 * error, or anything else, in which case the body is parsed. Only a parsed BaseResponse with no
 * Error clears InternalError, so callers treat a null InternalError as success.
 */
using IxbeLor.Core.Communication;
using IxbeLor.Core.Utils;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Auth.Communication
{
    public class AuthServiceRequestHandler : ServerRequestHandler
    {
        public void HandleUnityPostResponse<T>(UnityWebRequest unityWebRequest, out ServerResponseMessage<T> serverResponseMessage)
               where T : class
        {
            // The out value is always assigned here, so the branches below only override fields.
            // Any path that does not replace InternalError keeps this code-based value.
            serverResponseMessage = new ServerResponseMessage<T>()
            {
                InternalError = ErrorCodeHelper.GetHumanizedInternalError((int)unityWebRequest.responseCode),
                ResponseCode = unityWebRequest.responseCode
            };

            switch (unityWebRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    // A connection error with response code 504 becomes Timeout, and any other
                    // code becomes NoInternetError.
                    var errorCode = unityWebRequest.responseCode == 504
                        ? InternalErrorCode.Timeout
                        : InternalErrorCode.NoInternetError;
                    serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(errorCode);
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    // For a 400, the body text is searched for each phrase in order and the first
                    // match picks the code. A 400 whose body matches none of them keeps the
                    // code-based error set above.
                    if (unityWebRequest.responseCode == 400)
                    {
                        if (unityWebRequest.downloadHandler.text.Contains("invalid verification token"))
                        {
                            serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(InternalErrorCode.InvalidVerificationToken);
                        }
                        else if (unityWebRequest.downloadHandler.text.Contains("user not found"))
                        {
                            serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(InternalErrorCode.UserNotFound);
                        }
                        else if (unityWebRequest.downloadHandler.text.Contains("invalid_grant"))
                        {
                            serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(InternalErrorCode.InvalidGrant);
                        }
                        else if (unityWebRequest.downloadHandler.text.Contains("User isn't active"))
                        {
                            serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(InternalErrorCode.InactiveUser);
                        }
                    }
                    else
                    {
                        // Any other HTTP error gets the same status-code mapping as the initial
                        // value.
                        serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError((int)unityWebRequest.responseCode);
                    }
                    break;
                default:
                    // This branch is reached for successful requests and every other result. An
                    // empty body, a T that is not a BaseResponse, or a body that fails to parse
                    // leaves Response null and InternalError at its code-based value. For example,
                    // a 200 body with access_token and no error sets Response and clears
                    // InternalError.
                    var responseText = unityWebRequest.downloadHandler.text;

                    if (!string.IsNullOrEmpty(responseText))
                    {
                        try
                        {
                            var response = JsonConvert.DeserializeObject<T>(responseText);
                            if (response is BaseResponse baseServerResponse)
                            {
                                if (baseServerResponse.Error != null)
                                {
                                    serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError(baseServerResponse.Error.ErrorCode, baseServerResponse.Error.Message);
                                }
                                else
                                {
                                    serverResponseMessage.Response = response;
                                    serverResponseMessage.InternalError = null;
                                }
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Debug.LogError("Problem with deserialization of webRequestResponse");
                            Debug.LogError(exception.Message);
                        }
                    }

                    break;
            }
        }
    }
}
