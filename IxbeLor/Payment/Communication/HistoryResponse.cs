/*
 * Data-contract model of the payment history reply. The "data" object holds a list of orders, and
 * each order carries its id, creation time, amount, payment email, payment system type and
 * transaction status. The JSON member names come from the DataMember names, not from the property
 * names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.Payment.Data;

namespace IxbeLor.Payment.Communication
{
    [DataContract]
    public class HistoryResponse : BaseResponse
    {
        [DataMember(Name = "data")] public OrdersData Data { get; set; }

        [DataContract]
        public class OrdersData
        {
            /// <summary>
            /// Nothing here gives Orders a default value, so callers read it as it arrives in the
            /// payload.
            /// </summary>
            [DataMember(Name = "orders")] public List<Order> Orders { get; set; }
            
            [DataContract]
            public class Order
            {
                [DataMember(Name = "orderId")] public string OrderId { get; set; }
                [DataMember(Name = "createdAt")] public DateTime CreatedAt { get; set; }
                /// <summary>
                /// decimal keeps money amounts exact, with no binary floating-point rounding.
                /// </summary>
                [DataMember(Name = "amount")] public decimal Amount { get; set; }
                [DataMember(Name = "paymentEmail")] public string PaymentEmail { get; set; }
                [DataMember(Name = "paymentSystemType")] public DepositPaymentSystemType PaymentSystemType { get; set; }
                /// <summary>
                /// The "status" member is mapped to the TransactionStatus property.
                /// </summary>
                [DataMember(Name = "status")] public PaymentTransactionStatus TransactionStatus { get; set; }
            }
        }
    }
}
