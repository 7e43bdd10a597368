/*
 * Defines the reply contract for the transaction list and the HTTP service for wallets and
 * transactions. UserWalletService sends each request through BaseService.SendRequestAsync with no
 * body. GetUserWalletAsync passes the user id with the "wallets/{0}" path.
 * GetUserTransactionsAsync builds a query string that repeats TransactionTypes once for each
 * requested type. Replies are returned as received, and storing them is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Core.Communication;
using IxbeLor.UserWallet.Data;

namespace IxbeLor.UserWallet.Communication
{
    [DataContract]
    public class TransactionsResponse : BaseResponse
    {
        [DataContract]
        public class TransactionsData
        {
            [DataMember(Name = "items")] public Transaction[] Items;
        }
        
        [DataContract]
        public class Transaction
        {
            /// <summary>
            /// One history entry. Amount is paired with Direction for display, and CreatedAt is the
            /// entry time from "createdAt".
            /// </summary>
            [DataMember(Name = "entryType")] public CurrencyType EntryType;
            [DataMember(Name = "type")] public TransactionType Type;
            [DataMember(Name = "direction")] public TransactionDirection Direction;
            [DataMember(Name = "amount")] public decimal Amount;
            [DataMember(Name = "createdAt")] public DateTime CreatedAt;
        }
        
        [DataMember(Name = "data")]
        public TransactionsData Data;
    }

    public class UserWalletService : BaseService, IUserWalletApi
    {
        public UserWalletService(CancellationToken cancellationToken) : base(ServerCommunicatorType.UserWalletService, cancellationToken)
        {        
        }
        public async Task<ServerResponseMessage<UserWalletResponse>> GetUserWalletAsync(string userId)
        {
            // There is no request body for this GET. The userId is passed along with the
            // "wallets/{0}" path template.
            return await SendRequestAsync<BaseServerRequest, UserWalletResponse>(null, "wallets/{0}", HttpMethod.Get, userId);
        }

        public Task<ServerResponseMessage<TransactionsResponse>> GetUserTransactionsAsync(IEnumerable<TransactionType> transactionTypes)
        {
            // Appends each type as its integer value followed by "&". For example, types that cast
            // to 1 and 4 give "?TransactionTypes=1&TransactionTypes=4&".
            var builder = transactionTypes
                .Aggregate(new StringBuilder("?"),
                    (s, type) => s.Append($"TransactionTypes={(int)type}&"));
            // Removes the trailing "&". With an empty sequence it removes the lone "?" instead, so
            // the request goes to plain "transactions" with no query.
            builder.Remove(builder.Length - 1, 1);
            var queryString = builder.ToString();
            
            return SendRequestAsync<BaseServerRequest, TransactionsResponse>(null, "transactions" + queryString, HttpMethod.Get);
        }
    }
}
