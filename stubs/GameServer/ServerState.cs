// The game server stand-in's in-memory state: users, tokens, wallets and transactions, tournaments, games; seeded from seed.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.UserWallet.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public class Seed
    {
        public JObject Raw;

        public static Seed Load(string path) => new Seed { Raw = JObject.Parse(File.ReadAllText(path)) };

        public T Get<T>(string key) => Raw[key] == null ? default : Raw[key].ToObject<T>(JsonSerializer.Create(new JsonSerializerSettings()));

        public int TokenLifetimeSeconds => Raw.Value<int?>("tokenLifetimeSeconds") ?? 604800;

        public int PauseDurationSeconds => Raw.Value<int?>("pauseDurationSeconds") ?? 300;
    }

    public class Opponent
    {
        [JsonProperty("userName")] public string UserName;
        [JsonProperty("score")] public int Score;
        [JsonProperty("avatarId")] public string AvatarId;
    }

    public class Transaction
    {
        [JsonProperty("entryType")] public CurrencyType EntryType;
        [JsonProperty("type")] public TransactionType Type;
        [JsonProperty("direction")] public TransactionDirection Direction;
        [JsonProperty("amount")] public decimal Amount;
        [JsonProperty("createdAt")] public DateTime CreatedAt;
    }

    public class TournamentRun
    {
        public string Id;
        public TournamentTemplate Template;
        public DateTime JoinedAt;
        public int Score;
        public bool Submitted;
        public DateTime? FinishedAt;
        public DateTime? PausedAt;
        public TimeSpan Paused;
        public List<Opponent> Opponents;
        public int Rank;
        public bool NeedToClaim;
        public bool Claimed;
        public bool Refunded;
        public bool ExpiredUnseen;
        public bool RefundUnseen;
        public bool GameSubmitted;
        public int BoostMultiplier = 1;
        public List<UserWalletDto> EntryFees = new List<UserWalletDto>();
        public Features.Gameplay.Communication.GameResultsData Game;
        /// <summary>Set while a submitted run waits for its opponents who play along: when (on <see cref="ServerState.Clock"/>) it is ranked.</summary>
        public DateTime? ResultsAt;
    }

    public partial class User
    {
        public string Id;
        public string GuestToken;
        public string Phone;
        public string PendingPhone;
        public bool IsRegistered;
        public string UserName;
        public string FirstName;
        public string LastName;
        public string Email;
        public string Country;
        public string ZipCode;
        public DateTime? BirthDate;
        public DateTime CreatedAt;
        public string Avatar;
        public string AvatarId;
        public byte[] AvatarImage;
        public readonly Dictionary<CurrencyType, decimal> Wallet = new Dictionary<CurrencyType, decimal>();
        public readonly List<Transaction> Transactions = new List<Transaction>();
        public bool OnboardingStarted;
        public bool LiveOpsUnlocked;
        public bool SolitaireOnboardingDone;
        public readonly List<TournamentRun> Tournaments = new List<TournamentRun>();
        public decimal Xp;
        public decimal TotalDeposit;
        public decimal TotalWithdraw;
        public bool IsVip;
        public bool IsVipBattlePass;
        public readonly Dictionary<string, Features.Gameplay.Communication.GameResultsData> WelcomeGames = new Dictionary<string, Features.Gameplay.Communication.GameResultsData>();
        public readonly HashSet<int> LevelRewardsClaimed = new HashSet<int>();

        public TournamentRun ActiveTournament => Tournaments.FirstOrDefault(t => !t.Submitted);

        public decimal Balance(CurrencyType type) => Wallet.TryGetValue(type, out var value) ? value : 0m;
    }

    public partial class ServerState
    {
        public readonly Seed Seed;
        public readonly Random Random = new Random();
        public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        public readonly Dictionary<string, (string UserId, DateTime Expiry)> AccessTokens = new Dictionary<string, (string, DateTime)>();
        public readonly Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
        public readonly Dictionary<string, string> SmsCodes = new Dictionary<string, string>();
        public bool PurchasesSucceed;

        /// <summary>The time the tournaments' opponents play by (the wall clock; a test points it at the player's clock).</summary>
        public Func<DateTime> Clock = () => DateTime.UtcNow;

        public ServerState(Seed seed)
        {
            Seed = seed;
        }

        public static readonly CurrencyType[] WalletTypes = { CurrencyType.Cash, CurrencyType.BonusCash, CurrencyType.VirtualCurrency };

        public User NewUser()
        {
            var user = new User { Id = Guid.NewGuid().ToString(), CreatedAt = DateTime.UtcNow };
            foreach (var type in WalletTypes)
            {
                user.Wallet[type] = 0m;
            }
            var start = Seed.Get<Dictionary<CurrencyType, decimal>>("newUserWallet") ?? new Dictionary<CurrencyType, decimal>();
            foreach (var pair in start)
            {
                user.Wallet[pair.Key] = pair.Value;
            }
            user.UserName = GenerateUserName();
            Users[user.Id] = user;
            return user;
        }

        public string GenerateUserName()
        {
            var names = Seed.Get<List<string>>("userNames") ?? new List<string> { "Player" };
            while (true)
            {
                var name = names[Random.Next(names.Count)] + Random.Next(100, 10000);
                if (Users.Values.All(u => u.UserName != name))
                {
                    return name;
                }
            }
        }

        public User UserByAccessToken(string authorization)
        {
            if (string.IsNullOrEmpty(authorization))
            {
                return null;
            }
            var token = authorization.Contains(' ') ? authorization.Substring(authorization.IndexOf(' ') + 1) : authorization;
            if (!AccessTokens.TryGetValue(token, out var entry) || entry.Expiry < DateTime.UtcNow)
            {
                return null;
            }
            return Users.TryGetValue(entry.UserId, out var user) ? user : null;
        }

        public IxbeLor.Auth.Communication.AuthResponse IssueTokens(User user)
        {
            var access = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var refresh = Guid.NewGuid().ToString("N");
            AccessTokens[access] = (user.Id, DateTime.UtcNow.AddSeconds(Seed.TokenLifetimeSeconds));
            RefreshTokens[refresh] = user.Id;
            return new IxbeLor.Auth.Communication.AuthResponse
            {
                AccessToken = access,
                RefreshToken = refresh,
                ExpiresIn = Seed.TokenLifetimeSeconds,
                TokenType = "Bearer",
                Scope = "api offline_access"
            };
        }

        public void RemoveUser(User user)
        {
            Users.Remove(user.Id);
            foreach (var key in AccessTokens.Where(p => p.Value.UserId == user.Id).Select(p => p.Key).ToList())
            {
                AccessTokens.Remove(key);
            }
            foreach (var key in RefreshTokens.Where(p => p.Value == user.Id).Select(p => p.Key).ToList())
            {
                RefreshTokens.Remove(key);
            }
        }

        // ---- wallet ----

        public void Credit(User user, CurrencyType type, decimal amount, TransactionType reason)
        {
            if (amount == 0)
            {
                return;
            }
            user.Wallet[type] = user.Balance(type) + amount;
            user.Transactions.Add(new Transaction
            {
                EntryType = type, Type = reason, Amount = amount, CreatedAt = DateTime.UtcNow,
                Direction = amount > 0 ? TransactionDirection.Plus : TransactionDirection.Minus
            });
        }

        public void Debit(User user, CurrencyType type, decimal amount, TransactionType reason)
        {
            if (user.Balance(type) < amount)
            {
                throw new GameServer.ApiError(100, "Not enough funds.");
            }
            Credit(user, type, -amount, reason);
        }

        /// <summary>Pays rewards (cash, bonus cash, tokens into the wallet; XP into the user's progression).</summary>
        public void Pay(User user, IEnumerable<Reward.InnerReward> rewards, TransactionType reason)
        {
            foreach (var reward in rewards ?? Enumerable.Empty<Reward.InnerReward>())
            {
                Pay(user, reward.RewardType, reward.Amount, reason);
            }
        }

        public void Pay(User user, RewardType type, decimal amount, TransactionType reason)
        {
            switch (type)
            {
                case RewardType.Cash:
                case RewardType.VirtualCurrency:
                case RewardType.BonusCash:
                    Credit(user, (CurrencyType)(int)type, amount, reason);
                    break;
                case RewardType.Xp:
                    AddXp(user, amount);
                    break;
            }
        }

        public List<UserWalletDto> WalletDtos(User user) =>
            WalletTypes.Select(t => new UserWalletDto { CurrencyType = t, Balance = user.Balance(t) }).ToList();
    }
}
