// Game server stand-in: connect/token, phone codes, registration, user info, username, avatar, onboarding, wallets, transactions, settings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxbeLor.Auth.Communication;
using IxbeLor.Core.Communication;
using IxbeLor.RemoteSettings.Base;
using IxbeLor.User.Communication;
using IxbeLor.User.Data;
using IxbeLor.UserWallet.Communication;
using IxbeLor.UserWallet.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public partial class GameServer
    {
        private void MapAuth()
        {
            App.MapPost("/connect/token", async (HttpContext http) =>
            {
                await ReadBodyAsync(http);
                lock (State)
                {
                    var form = http.Request.HasFormContentType ? http.Request.Form : null;
                    string Field(string name) => form != null && form.TryGetValue(name, out var v) ? v.ToString() : null;
                    User user;
                    switch (Field("grant_type"))
                    {
                        case "guest_token":
                        {
                            var guestToken = Field("guest_validation_token");
                            if (string.IsNullOrEmpty(guestToken))
                            {
                                return Results.BadRequest(new { error = "invalid_request", error_description = "guest_validation_token is required" });
                            }
                            user = State.Users.Values.FirstOrDefault(u => u.GuestToken == guestToken && !u.IsRegistered);
                            if (user == null)
                            {
                                user = State.NewUser();
                                user.GuestToken = guestToken;
                            }
                            break;
                        }
                        case "phone_number_token":
                        {
                            var phone = Field("phone_number");
                            if (phone == null || !State.SmsCodes.TryGetValue(phone, out var code) || code != Field("verification_token"))
                            {
                                return Results.BadRequest(new { error = "invalid_grant", error_description = "invalid verification token" });
                            }
                            user = State.Users.Values.FirstOrDefault(u => u.IsRegistered && u.Phone == phone)
                                   ?? State.Users.Values.FirstOrDefault(u => u.PendingPhone == phone);
                            if (user == null)
                            {
                                return Results.BadRequest(new { error = "invalid_request", error_description = "user not found" });
                            }
                            State.SmsCodes.Remove(phone);
                            if (user.PendingPhone == phone)
                            {
                                user.Phone = phone;
                                user.PendingPhone = null;
                                user.IsRegistered = true;
                            }
                            break;
                        }
                        case "refresh_token":
                        {
                            var refresh = Field("refresh_token");
                            if (refresh == null || !State.RefreshTokens.TryGetValue(refresh, out var userId) || !State.Users.TryGetValue(userId, out user))
                            {
                                return Results.BadRequest(new { error = "invalid_grant" });
                            }
                            State.RefreshTokens.Remove(refresh);
                            break;
                        }
                        default:
                            return Results.BadRequest(new { error = "unsupported_grant_type" });
                    }
                    return Results.Content(ToJson(State.IssueTokens(user)), "application/json");
                }
            });

            Api("POST", "phone-number/send", call =>
            {
                var request = call.Read<SignUpRequest>();
                if (string.IsNullOrEmpty(request?.PhoneNumber))
                {
                    throw new ApiError(100, "Phone number is required.");
                }
                SendSmsCode(request.PhoneNumber);
                return new AuthResponse();
            }, anonymous: true);
        }

        private void SendSmsCode(string phone)
        {
            var code = State.Random.Next(0, 1000000).ToString("D6");
            State.SmsCodes[phone] = code;
            Console.WriteLine($"SMS to {phone}: your verification code is {code}");
        }

        private UserResponse UserResponseOf(User user) => new UserResponse { Data = UserData(user) };

        private UserCommonData UserData(User user) => new UserCommonData
        {
            UserId = user.Id,
            UserName = user.UserName,
            FirstName = user.FirstName,
            LastName = user.LastName,
            Email = user.Email,
            PhoneNumber = user.Phone,
            Country = user.Country,
            ZipCode = user.ZipCode,
            BirthDate = user.BirthDate,
            CreatedAt = user.CreatedAt,
            IsRegistered = user.IsRegistered,
            Avatar = user.Avatar,
            AvatarId = user.AvatarId,
            IsDepositor = user.TotalDeposit > 0,
            IsVip = user.IsVip,
            IsVipBattlePass = user.IsVipBattlePass,
            TotalDepositAmount = user.TotalDeposit,
            TotalWithdrawAmount = user.TotalWithdraw,
            RtpCash = 0m
        };

        private void MapUser()
        {
            Api("POST", "users/register", call =>
            {
                var request = call.Read<RegistrationRequest>();
                if (request == null || string.IsNullOrEmpty(request.PhoneNumber))
                {
                    throw new ApiError(100, "Phone number is required.");
                }
                if (State.Users.Values.Any(u => u != call.User && u.IsRegistered && u.Phone == request.PhoneNumber))
                {
                    throw new ApiError(100, "This phone number is already registered.");
                }
                var user = call.User;
                user.FirstName = request.FirstName;
                user.LastName = request.LastName;
                user.Email = request.Email;
                user.Country = request.Country;
                user.ZipCode = request.ZipCode;
                user.BirthDate = request.BirthDate;
                user.PendingPhone = request.PhoneNumber;
                SendSmsCode(request.PhoneNumber);
                return UserResponseOf(user);
            });

            Api("DELETE", "users/delete", call =>
            {
                State.RemoveUser(call.User);
                return new BaseResponse();
            });

            Api("GET", "user-info", call => UserResponseOf(call.User));

            Api("GET", "user-info/username", call => new UsernameResponse
            {
                Data = new UsernameResponse.CommonData { Username = State.GenerateUserName() }
            }, anonymous: true);

            Api("PUT", "user-info/username", call =>
            {
                var name = call.Read<UpdateUserInfoRequest>()?.UserName?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    throw new ApiError(100, "Username is required.");
                }
                if (State.Users.Values.Any(u => u != call.User && string.Equals(u.UserName, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new ApiError(100, "This username is already taken.");
                }
                call.User.UserName = name;
                return UserResponseOf(call.User);
            });

            Api("POST", "user-avatar", call =>
            {
                var file = call.Form?.Files.FirstOrDefault();
                if (file == null)
                {
                    throw new ApiError(100, "Avatar image is required.");
                }
                using (var memory = new MemoryStream())
                {
                    file.CopyTo(memory);
                    call.User.AvatarImage = memory.ToArray();
                }
                call.User.AvatarId = Path.GetFileNameWithoutExtension(file.FileName);
                call.User.Avatar = $"{call.Http.Request.Scheme}://{call.Http.Request.Host}/avatars/{call.User.Id}.png";
                return new BaseResponse();
            });

            App.MapGet("/avatars/{id}.png", (string id) =>
            {
                lock (State)
                {
                    return State.Users.TryGetValue(id, out var user) && user.AvatarImage != null
                        ? Results.Bytes(user.AvatarImage, "image/png")
                        : Results.NotFound();
                }
            });

            Api("GET", "user/onboarding", call => new UserOnboardingResponse
            {
                Data = new UserOnboardingResponse.CommonData { Status = OnboardingStatus(call.User), LevelToUnlockStatus = 0 }
            });

            Api("POST", "user/onboarding", call =>
            {
                call.User.OnboardingStarted = true;
                return new BaseResponse();
            });

            Api("POST", "user/onboarding/unlock", call =>
            {
                call.User.LiveOpsUnlocked = true;
                return new BaseResponse();
            });

            Api("GET", "wallets/{userId}", call =>
            {
                if (call.Route("userId") != call.User.Id)
                {
                    throw new ApiError(100, "Wallet not found.");
                }
                return new UserWalletResponse { Data = new UserWalletResponse.CommonData { Wallets = State.WalletDtos(call.User) } };
            });

            Api("GET", "transactions", call =>
            {
                var types = call.QueryAll("TransactionTypes").Select(v => (TransactionType)int.Parse(v)).ToList();
                var items = call.User.Transactions
                    .Where(t => types.Count == 0 || types.Contains(t.Type))
                    .OrderByDescending(t => t.CreatedAt)
                    .ToArray();
                return new { data = new { items } };
            });

            Api("GET", "settings/{category}", call =>
            {
                var category = Category(call.Route("category"));
                return new RemoteSettingsCategoryResponse
                {
                    Data = category.Properties().Select(p => Setting(call.Route("category"), p)).ToList()
                };
            });

            Api("GET", "settings/{category}/{name}", call =>
            {
                var property = Category(call.Route("category")).Property(call.Route("name"));
                if (property == null)
                {
                    throw new ApiError(100, "Setting not found.");
                }
                return new RemoteSettingsCategoryElementResponse { Data = Setting(call.Route("category"), property) };
            });
        }

        /// <summary>Onboarding goes one step further with each finished tournament once started; unlocking the live-ops ends it.</summary>
        private static UserOnboardingStatus OnboardingStatus(User user)
        {
            if (user.LiveOpsUnlocked)
            {
                return UserOnboardingStatus.LiveMetagamesUnlocked;
            }
            if (!user.OnboardingStarted)
            {
                return UserOnboardingStatus.None;
            }
            var finished = user.Tournaments.Count(t => t.Submitted);
            return (UserOnboardingStatus)Math.Min(finished, (int)UserOnboardingStatus.OnboardingCompleted);
        }

        private JObject Category(string name) =>
            (State.Seed.Raw["settings"] as JObject)?.Properties()
                .FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value as JObject
            ?? new JObject();

        private static RemoteSettingsCategoryData Setting(string category, JProperty property) => new RemoteSettingsCategoryData
        {
            Name = property.Name,
            Category = category,
            Value = property.Value.Type == JTokenType.String ? property.Value.ToString() : property.Value.ToString(Newtonsoft.Json.Formatting.None)
        };
    }
}
