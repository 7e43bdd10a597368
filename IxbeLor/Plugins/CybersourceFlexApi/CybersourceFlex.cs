/*
 * Turns the callback-based Android token request into an awaitable task. Each
 * TransientTokenRequest creates a new TaskCompletionSource and starts the native call. The success
 * or failure callback then completes it with either a token or an error, leaving the other item
 * null.
 */
using System.Threading.Tasks;

namespace IxbeLor.Plugins.CybersourceFlexApi
{
    /// <summary>
    /// Native plugin for Cybersource Flex
    /// </summary>
    public class CybersourceFlex
    {
        /// <summary>
        /// Replaced on every request, so TransientTokenResultTask must be read after calling
        /// TransientTokenRequest.
        /// </summary>
        private TaskCompletionSource<(string token, string error)> _tcs;

        /// <summary>
        /// Task that return result or error of requesting transient token
        /// </summary>
        public Task<(string token, string error)> TransientTokenResultTask => _tcs.Task;

        /// <summary>
        /// Requests a transient tokens and returns results async
        /// </summary>
        public void TransientTokenRequest(string captureContext, string cardNumber, string expirationMonth, string expirationYear, string cvv)
        {
            _tcs = new TaskCompletionSource<(string token, string error)>();
            
            CreateTransientTokenAndroid(captureContext, cardNumber, expirationMonth, expirationYear, cvv);
        }

        private void CreateTransientTokenAndroid(string captureContext, string cardNumber, string expirationMonth, string expirationYear, string cvv)
        {
            var plugin = new CybersourceFlexAndroid.FlexAndroidPluginBridge();
            // The bridge takes cvv before the expiry fields, so the arguments are reordered here
            // relative to this method's own parameters.
            plugin.CreateTransientToken(captureContext, cardNumber, cvv, expirationMonth, expirationYear, OnSuccess, OnFail);
        }
        
        private void OnSuccess(string token)
        {
            _tcs.SetResult((token, null));
        }
        
        private void OnFail(string error)
        {
            // Failure also completes through SetResult rather than an exception, so awaiting
            // callers check the error item instead of catching.
            _tcs.SetResult((null, error));
        }
        
        private void CreateTransientTokenEditor()
        {
            _tcs.SetResult(("test_token", null));
        }
    }
}
