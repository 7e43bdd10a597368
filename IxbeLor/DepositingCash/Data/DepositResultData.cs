/*
 * Outcome of a deposit attempt: a success flag, the user status after the deposit and an action
 * token.
 */
namespace IxbeLor.DepositingCash.Data
{
    public class DepositResultData
    {
        public DepositResultData(bool isSuccess, UserStatusAfterDeposit result, string actionToken = "")
        {
            IsSuccess = isSuccess;
            Result = result;
            ActionToken = actionToken;
        }

        public bool IsSuccess { get; }
        public UserStatusAfterDeposit Result { get; }
        public string ActionToken { get; }

        /// <summary>
        /// Shortcut for failure: false, Undefined status and an empty token.
        /// </summary>
        public static DepositResultData Failed()
        {
            return new DepositResultData(false, UserStatusAfterDeposit.Undefined, "");
        }
    }
}
