/*
 * Turns a finished UnityWebRequest into a ServerResponseMessage. The HTTP status code is always
 * copied, and InternalError is derived from the transport result, the status code or an error
 * object in the JSON body. Response is set only when the body deserializes to a BaseResponse
 * without an Error.
 */
using IxbeLor.Core.Utils;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace IxbeLor.Core.Communication
{
    public class ServerRequestHandler : IServerRequestHandler
    {
        public virtual void HandleResponse<T>(UnityWebRequest unityWebRequest, out ServerResponseMessage<T> serverResponseMessage) where T : class
        {
            // The status-code error is a default that the cases below may overwrite or clear.
            serverResponseMessage = new ServerResponseMessage<T>
            {
                InternalError = ErrorCodeHelper.GetHumanizedInternalError((int)unityWebRequest.responseCode),
                ResponseCode = unityWebRequest.responseCode,
            };
            switch (unityWebRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                    {
                        var connectionError = InternalErrorCode.Timeout;
                        // A connection error with status 504 becomes Timeout; any other code, for
                        // example 0 when no response arrived, becomes NoInternetError.
                        if (unityWebRequest.responseCode != 504)
                        {
                            connectionError = InternalErrorCode.NoInternetError;
                        }
                        serverResponseMessage.InternalError = ErrorCodeHelper.GetHumanizedInternalError((int)connectionError);
                        break;
                    }

                case UnityWebRequest.Result.ProtocolError:
                    {
                        // Recomputes the same value as the default, so a protocol error keeps its
                        // status-code error and never reads the body.
                        serverResponseMessage.InternalError =  ErrorCodeHelper.GetHumanizedInternalError((int)unityWebRequest.responseCode);
                        break;
                    }

                default:
                    // Covers Success and every other result, and reads the body only in these
                    // cases.
                    var jsonText = unityWebRequest.downloadHandler.text;
                    // An empty body leaves Response null and keeps the status-code error.
                    if (!string.IsNullOrEmpty(jsonText))
                    {
                        try
                        {
                            var response = JsonConvert.DeserializeObject<T>(jsonText);
                            // If T does not derive from BaseResponse, Response stays null even
                            // after a successful parse.
                            if (response is BaseResponse baseResponse)
                            {
                                if (baseResponse.Error != null)
                                {
                                    // An error object in the body wins over the status code,
                                    // carrying the server's code and message.
                                    serverResponseMessage.InternalError =  ErrorCodeHelper.GetHumanizedInternalError(baseResponse.Error.ErrorCode, baseResponse.Error.Message);
                                }
                                else
                                {
                                    serverResponseMessage.Response = response;
                                    // Clearing InternalError marks success, even if the status
                                    // code had produced an error value.
                                    serverResponseMessage.InternalError = null;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // After a parse failure the message keeps the status-code error and a
                            // null Response; the exception does not reach the caller.
                            Debug.LogError("Problem with deserialization of webRequestResponse");
                            Debug.LogError(e.Message);
                        }
                    }

                    break;
            }
        }
    }
}
