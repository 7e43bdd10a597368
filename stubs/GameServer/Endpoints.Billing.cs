// Game server stand-in: deposits (products, settings, payment instruments, checkout), withdrawal and payment history.
// Billing is unpaid: checkout init and start succeed, finish answers an error unless a test called MakePurchasesSucceed
// (a free pack, paid with the Free system, needs no payment);
// the PayPal checkout page returns the cancel status.
using System;
using System.Collections.Generic;
using System.Linq;
using IxbeLor.Core.Communication;
using IxbeLor.DepositingCash.Communication;
using IxbeLor.DepositingCash.Data;
using IxbeLor.Payment.Communication;
using IxbeLor.Payment.Data;
using IxbeLor.UserWallet.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public class CheckoutSession
    {
        public string Id;
        public string UserId;
        public string ProductId;
        public DepositPaymentSystemType PaymentSystemType;
        public bool Started;
        public bool Finished;
        public string TransactionId;
        public string ActionToken;
    }

    public class UnclaimedDeposit
    {
        public DepositPackageType PackageType;
        public string ProductId;
        public string ActionToken;
        public UnclaimedDepositsResponse.WheelInfo WheelInfo;
        public List<DepositReward> Rewards;
    }

    public partial class User
    {
        public readonly Dictionary<string, int> Purchases = new Dictionary<string, int>();
        public readonly List<PaymentInstrumentsResponse.PaymentInstrument> PaymentInstruments = new List<PaymentInstrumentsResponse.PaymentInstrument>();
        public readonly List<UnclaimedDeposit> UnclaimedDeposits = new List<UnclaimedDeposit>();
        public readonly List<HistoryResponse.OrdersData.Order> Orders = new List<HistoryResponse.OrdersData.Order>();
    }

    public partial class ServerState
    {
        public readonly Dictionary<string, CheckoutSession> Checkouts = new Dictionary<string, CheckoutSession>();
    }

    public partial class GameServer
    {
        /// <summary>A seeded product (single offer or a multi-offer package): its package type, id and contents.</summary>
        private class Product
        {
            public DepositPackageType PackageType;
            public string Id;
            public decimal Cash;
            public decimal BonusCash;
            public decimal VirtualCurrency;
            public decimal Xp;
            public int? Limit;
            public UnclaimedDepositsResponse.WheelInfo WheelInfo;
        }

        private List<GetProductsResponse.CommonData> SeedProducts(DepositPackageType type) =>
            (State.Seed.Get<Dictionary<DepositPackageType, List<GetProductsResponse.CommonData>>>("depositProducts") ?? new Dictionary<DepositPackageType, List<GetProductsResponse.CommonData>>())
            .TryGetValue(type, out var list) ? list : new List<GetProductsResponse.CommonData>();

        private MultiProductsResponse.CommonData SeedMulti(DepositPackageType type) =>
            (State.Seed.Get<Dictionary<DepositPackageType, MultiProductsResponse.CommonData>>("multiProducts") ?? new Dictionary<DepositPackageType, MultiProductsResponse.CommonData>())
            .TryGetValue(type, out var multi) ? multi : null;

        private IEnumerable<Product> AllProducts()
        {
            foreach (DepositPackageType type in Enum.GetValues(typeof(DepositPackageType)))
            {
                foreach (var p in SeedProducts(type))
                {
                    yield return new Product
                    {
                        PackageType = type, Id = p.Id, Cash = p.CashAmount, BonusCash = p.BonusCashAmount, VirtualCurrency = p.VirtualCurrencyAmount,
                        Limit = p.MaxAvailableAmount, WheelInfo = p.WheelInfo
                    };
                }
                foreach (var p in SeedMulti(type)?.Packages ?? new List<MultiProductsResponse.MultiProductsPackage>())
                {
                    yield return new Product
                    {
                        PackageType = type, Id = p.Id, Cash = p.CashAmount, BonusCash = p.BonusCashAmount, VirtualCurrency = p.VirtualCurrencyAmount,
                        Xp = p.Xp, Limit = p.AvailableAmountForUser
                    };
                }
            }
        }

        private static int Purchased(User user, string productId) => user.Purchases.TryGetValue(productId, out var count) ? count : 0;

        private static DepositPackageType PackageType(string value) =>
            int.TryParse(value, out var number) ? (DepositPackageType)number : Enum.Parse<DepositPackageType>(value, true);

        private static CurrencyType CurrencyOf(DepositRewardType type) => type switch
        {
            DepositRewardType.Cash => CurrencyType.Cash,
            DepositRewardType.BonusCash => CurrencyType.BonusCash,
            DepositRewardType.VirtualCurrency => CurrencyType.VirtualCurrency,
            _ => CurrencyType.Nothing
        };

        private void PayDepositRewards(User user, IEnumerable<DepositReward> rewards)
        {
            foreach (var reward in rewards)
            {
                if (reward.Type == DepositRewardType.Xp)
                {
                    State.AddXp(user, reward.Amount);
                }
                else if (CurrencyOf(reward.Type) != CurrencyType.Nothing)
                {
                    State.Credit(user, CurrencyOf(reward.Type), reward.Amount, TransactionType.Deposit);
                }
            }
        }

        /// <summary>A paid checkout: the product goes into the wallet; a product with a wheel leaves a spin to claim.</summary>
        private void CompletePurchase(User user, CheckoutSession session)
        {
            var product = AllProducts().First(p => p.Id == session.ProductId);
            session.Finished = true;
            session.TransactionId = Guid.NewGuid().ToString();
            session.ActionToken = Guid.NewGuid().ToString("N");
            user.Purchases[product.Id] = Purchased(user, product.Id) + 1;
            user.TotalDeposit += product.Cash;
            State.Credit(user, CurrencyType.Cash, product.Cash, TransactionType.Deposit);
            State.Credit(user, CurrencyType.BonusCash, product.BonusCash, TransactionType.Deposit);
            State.Credit(user, CurrencyType.VirtualCurrency, product.VirtualCurrency, TransactionType.Deposit);
            State.AddXp(user, product.Xp);
            if (product.WheelInfo?.Items?.Count > 0)
            {
                var item = product.WheelInfo.Items[State.Random.Next(product.WheelInfo.Items.Count)];
                // the deposit first, then the wheel's prize (the client reads them in this order)
                user.UnclaimedDeposits.Add(new UnclaimedDeposit
                {
                    PackageType = product.PackageType, ProductId = product.Id, ActionToken = session.ActionToken,
                    WheelInfo = product.WheelInfo, Rewards = new List<DepositReward> { new DepositReward { Type = DepositRewardType.Cash, Amount = product.Cash }, item.Reward }
                });
            }
        }

        private void MapBilling()
        {
            Api("GET", "deposit/{type}/products", call =>
            {
                var user = call.User;
                var now = DateTime.UtcNow;
                var products = SeedProducts(PackageType(call.Route("type")))
                    .Where(p => (p.StartAt == null || p.StartAt <= now) && (p.EndAt == null || p.EndAt > now))
                    .Select(p => JObject.FromObject(p).ToObject<GetProductsResponse.CommonData>())
                    .ToList();
                foreach (var p in products)
                {
                    p.CurrentAvailableAmount = p.MaxAvailableAmount.HasValue ? Math.Max(0, p.MaxAvailableAmount.Value - Purchased(user, p.Id)) : (int?)null;
                    if (p.Assets != null)
                    {
                        // seeded asset paths are on this server
                        string Absolute(string path) => path != null && path.StartsWith("/") ? $"{call.Http.Request.Scheme}://{call.Http.Request.Host}{path}" : path;
                        (p.Assets.MainBackground, p.Assets.ButtonBackground, p.Assets.FloatingBackground, p.Assets.MoreValueSprite) =
                            (Absolute(p.Assets.MainBackground), Absolute(p.Assets.ButtonBackground), Absolute(p.Assets.FloatingBackground), Absolute(p.Assets.MoreValueSprite));
                    }
                }
                return new GetProductsResponse { Data = products.Where(p => p.CurrentAvailableAmount != 0).ToList() };
            });

            Api("GET", "deposit/settings", call => new GetSettingsResponse
            {
                Data = State.Seed.Get<GetSettingsResponse.CommonData>("depositSettings")
            });

            Api("GET", "deposit/purchase/payment-instruments", call => new PaymentInstrumentsResponse
            {
                Data = call.User.PaymentInstruments.OrderByDescending(p => p.LastUsedAt).ToList()
            });

            Api("POST", "deposit/purchase/checkout/init", call =>
            {
                var request = call.Read<PurchaseInitRequest>();
                var product = AllProducts().FirstOrDefault(p => p.Id == request?.ProductId);
                if (product == null)
                {
                    throw new ApiError(100, "Product not found.");
                }
                if (product.Limit.HasValue && Purchased(call.User, product.Id) >= product.Limit.Value)
                {
                    throw new ApiError(100, "This offer is no longer available.");
                }
                if (request.PaymentSystemType == DepositPaymentSystemType.Free && product.Cash > 0)
                {
                    throw new ApiError(100, "This product is not free.");
                }
                var location = LocationOf(request.UserLocation?.Latitude ?? 0, request.UserLocation?.Longitude ?? 0);
                var session = new CheckoutSession
                {
                    Id = Guid.NewGuid().ToString(), UserId = call.User.Id, ProductId = product.Id, PaymentSystemType = request.PaymentSystemType
                };
                State.Checkouts[session.Id] = session;
                return new PostPurchaseInitResponse
                {
                    Data = new PostPurchaseInitResponse.CommonData
                    {
                        SessionId = session.Id,
                        IsLocationApproved = location.Approved,
                        CaptureContext = request.NeedCaptureContext ? Convert.ToBase64String(Guid.NewGuid().ToByteArray()) : null,
                        UserLocationResponse = new PostPurchaseInitResponse.UserLocationResponse { СountryCode = location.CountryCode, CountryName = location.CountryCode }
                    }
                };
            });

            Api("POST", "deposit/purchase/checkout/start", call =>
            {
                var request = call.Read<PurchaseStartRequest>();
                var session = Session(call, request?.SessionId);
                session.Started = true;
                if (request.NeedToSavePaymentInstrument && !string.IsNullOrEmpty(request.OneTimePurchaseToken)
                    && call.User.PaymentInstruments.All(p => p.OneTimePurchaseToken != request.OneTimePurchaseToken))
                {
                    call.User.PaymentInstruments.Add(new PaymentInstrumentsResponse.PaymentInstrument
                    {
                        OneTimePurchaseToken = request.OneTimePurchaseToken,
                        PaymentSystemType = session.PaymentSystemType,
                        LastUsedAt = DateTime.UtcNow,
                        MaskedValue = request.OneTimePurchaseToken.Substring(Math.Max(0, request.OneTimePurchaseToken.Length - 4)),
                        CreditCardType = CreditCardType.Visa
                    });
                }
                return new PostPurchaseStartResponse
                {
                    Data = new PostPurchaseStartResponse.CommonData
                    {
                        SessionId = session.Id,
                        CheckOutUrl = session.PaymentSystemType == DepositPaymentSystemType.PayPal
                            ? $"{call.Http.Request.Scheme}://{call.Http.Request.Host}/paypal/checkout/{session.Id}"
                            : null
                    }
                };
            });

            Api("POST", "deposit/purchase/checkout/finish", call =>
            {
                var session = Session(call, call.Read<PurchaseFinishRequest>()?.SessionId);
                if (!session.Started)
                {
                    throw new ApiError(100, "The checkout was not started.");
                }
                if (!session.Finished)
                {
                    var free = session.PaymentSystemType == DepositPaymentSystemType.Free && AllProducts().First(p => p.Id == session.ProductId).Cash == 0;
                    if (!free && !State.PurchasesSucceed)
                    {
                        throw new ApiError(402, "The payment was not completed.");
                    }
                    CompletePurchase(call.User, session);
                }
                return new PostPurchaseFinishResponse
                {
                    Data = new PostPurchaseFinishResponse.CommonData { TransactionId = session.TransactionId, ActionToken = session.ActionToken }
                };
            });

            // offer pictures: a 1x1 PNG for any name
            App.MapGet("/offer-assets/{name}.png", (string name) => Results.Bytes(Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="), "image/png"));

            App.MapGet("/paypal/checkout/{sessionId}", (string sessionId) =>
            {
                var link = $"{State.Seed.Raw.Value<string>("appScheme") ?? "solitaire"}://paypalStatus=204";
                return Results.Content($"<html><body><p>Payment cancelled.</p><a href=\"{link}\">{link}</a></body></html>", "text/html");
            });

            Api("GET", "deposit/products/multi/{type}", call =>
            {
                var multi = SeedMulti(PackageType(call.Route("type")));
                if (multi == null)
                {
                    return new MultiProductsResponse();
                }
                var copy = JObject.FromObject(multi).ToObject<MultiProductsResponse.CommonData>();
                var previousDone = true;
                foreach (var package in copy.Packages ?? new List<MultiProductsResponse.MultiProductsPackage>())
                {
                    package.AvailableAmountUserProgress = Purchased(call.User, package.Id);
                    var done = package.AvailableAmountUserProgress >= package.AvailableAmountForUser;
                    package.Status = done ? DepositPackageUserStatus.Completed : previousDone ? DepositPackageUserStatus.InProgress : DepositPackageUserStatus.Locked;
                    previousDone = done;
                }
                return new MultiProductsResponse { Data = copy };
            });

            Api("GET", "deposit/{type}/products/claim", call =>
            {
                var type = PackageType(call.Route("type"));
                var productId = call.Query("productId");
                var actionToken = call.Query("ActionToken");
                return new UnclaimedDepositsResponse
                {
                    Data = call.User.UnclaimedDeposits
                        .Where(d => d.PackageType == type && (productId == null || d.ProductId == productId) && (actionToken == null || d.ActionToken == actionToken))
                        .Select(d => new UnclaimedDepositsResponse.CommonData { Id = d.ProductId, ActionToken = d.ActionToken, WheelInfo = d.WheelInfo, Rewards = d.Rewards })
                        .ToList()
                };
            });

            Api("POST", "deposit/{type}/products/{productId}/claim", call =>
            {
                var actionToken = call.Read<ClaimDepositRewardsRequest>()?.ActionToken;
                var deposit = call.User.UnclaimedDeposits.FirstOrDefault(d => d.ProductId == call.Route("productId") && d.ActionToken == actionToken);
                if (deposit == null)
                {
                    throw new ApiError(100, "Nothing to claim.");
                }
                call.User.UnclaimedDeposits.Remove(deposit);
                var prize = deposit.Rewards.Skip(1).ToList(); // the deposit itself was paid at the checkout's finish
                PayDepositRewards(call.User, prize);
                return new ClaimDepositRewardsResponse { Data = new ClaimDepositRewardsResponse.CommonData { Rewards = prize } };
            });

            Api("POST", "payment/withdrawal", call =>
            {
                var request = call.Read<WithdrawalRequest>();
                var minimum = State.Seed.Raw.Value<decimal?>("minimumWithdrawal") ?? 10m;
                if (request == null || request.Amount < minimum)
                {
                    throw new ApiError(4, $"The minimum withdrawal amount is ${minimum}.");
                }
                if (string.IsNullOrEmpty(request.Email))
                {
                    throw new ApiError(100, "A PayPal email is required.");
                }
                State.Debit(call.User, CurrencyType.Cash, request.Amount, TransactionType.Withdrawal);
                // a withdrawal forfeits all bonus cash (the client's confirmation says so)
                if (call.User.Balance(CurrencyType.BonusCash) > 0)
                {
                    State.Debit(call.User, CurrencyType.BonusCash, call.User.Balance(CurrencyType.BonusCash), TransactionType.SubtractAsset);
                }
                call.User.TotalWithdraw += request.Amount;
                var order = new HistoryResponse.OrdersData.Order
                {
                    OrderId = Guid.NewGuid().ToString(),
                    CreatedAt = DateTime.UtcNow,
                    Amount = request.Amount,
                    PaymentEmail = request.Email,
                    PaymentSystemType = DepositPaymentSystemType.PayPal,
                    TransactionStatus = PaymentTransactionStatus.Processing
                };
                call.User.Orders.Add(order);
                return new WithdrawalResponse
                {
                    Data = new WithdrawalResponse.CommonData { OrderId = order.OrderId, Wallets = State.WalletDtos(call.User) }
                };
            });

            Api("GET", "payment/history", call => new HistoryResponse
            {
                Data = new HistoryResponse.OrdersData { Orders = call.User.Orders.OrderByDescending(o => o.CreatedAt).ToList() }
            });
        }

        private CheckoutSession Session(Call call, string sessionId)
        {
            if (sessionId == null || !State.Checkouts.TryGetValue(sessionId, out var session) || session.UserId != call.User.Id)
            {
                throw new ApiError(100, "Checkout session not found.");
            }
            return session;
        }

        /// <summary>A location is approved unless it lies in one of the seeded blocked areas.</summary>
        private (bool Approved, string CountryCode) LocationOf(float latitude, float longitude)
        {
            var location = State.Seed.Raw["location"] as JObject ?? new JObject();
            var blocked = (location["blockedAreas"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(a =>
                latitude >= a.Value<float>("minLatitude") && latitude <= a.Value<float>("maxLatitude") &&
                longitude >= a.Value<float>("minLongitude") && longitude <= a.Value<float>("maxLongitude"));
            return (blocked == null, blocked?.Value<string>("countryCode") ?? location.Value<string>("countryCode") ?? "US");
        }
    }
}
