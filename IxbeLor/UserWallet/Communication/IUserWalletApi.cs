/*
 * Declares async wallet calls: reading a wallet by user id, and reading transactions filtered by
 * any enumerable of TransactionType values.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.UserWallet.Communication
{
    public interface IUserWalletApi
    {
        Task<ServerResponseMessage<UserWalletResponse>> GetUserWalletAsync(string userId);

        Task<ServerResponseMessage<TransactionsResponse>> GetUserTransactionsAsync(IEnumerable<TransactionType> transactionTypes);
    }
}
