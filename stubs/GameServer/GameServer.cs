// Stand-in for the game's backend server (the IxbeLor SDK backend and the Solitaire game service).
// State lives in memory, seeded from seed.json; answers use the client's own request/response classes.
// Start it in-process: `var server = GameServer.Create("http://127.0.0.1:0"); await server.StartAsync(); server.Url ...`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStub
{
    public partial class GameServer
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public WebApplication App { get; }

        public ServerState State { get; }

        private GameServer(WebApplication app, ServerState state)
        {
            App = app;
            State = state;
        }

        /// <summary>Builds the server. url null: the `Urls` setting (appsettings.json or --urls); seedPath null: seed.json beside the program;
        /// state: the state of an earlier server (the server comes back after an outage).</summary>
        public static GameServer Create(string url, string seedPath = null, string[] args = null, ServerState state = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                // no watching of the settings files: each server would hold file watchers for the life of the process
                Args = (args ?? Array.Empty<string>()).Append("--hostBuilder:reloadConfigOnChange=false").ToArray(),
                ContentRootPath = AppContext.BaseDirectory
            });
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            state ??= new ServerState(Seed.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json")));
            var app = builder.Build();
            var server = new GameServer(app, state);
            server.MapAuth();
            server.MapUser();
            server.MapTournaments();
            server.MapSolitaire();
            server.MapBilling();
            server.MapMeta();
            return server;
        }

        public Task StartAsync() => App.StartAsync();

        public Task StopAsync() => App.StopAsync();

        /// <summary>The address the server listens on (after start; a port 0 in the url becomes the real one).</summary>
        public string Url => App.Services.GetService(typeof(Microsoft.AspNetCore.Hosting.Server.IServer)) is Microsoft.AspNetCore.Hosting.Server.IServer s
            ? s.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault()
            : null;

        /// <summary>The last SMS code sent to the phone number (also printed on the console).</summary>
        public string SmsCode(string phoneNumber)
        {
            lock (State)
            {
                return State.SmsCodes.TryGetValue(phoneNumber, out var code) ? code : null;
            }
        }

        /// <summary>Test hook: the user's started checkouts (and those started later while on) are paid, so checkout finish succeeds.</summary>
        public void MakePurchasesSucceed(bool succeed = true)
        {
            lock (State)
            {
                State.PurchasesSucceed = succeed;
            }
        }

        // ---- plumbing ----

        public class ApiError : Exception
        {
            public int Code { get; }

            public ApiError(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        public class Call
        {
            public HttpContext Http;
            public User User;
            public string Body;

            public string Route(string name) => Http.Request.RouteValues.TryGetValue(name, out var v) ? v?.ToString() : null;

            public string Query(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

            public IEnumerable<string> QueryAll(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToArray() : Array.Empty<string>();

            public T Read<T>() where T : class
            {
                if (string.IsNullOrWhiteSpace(Body) || Body.Trim() == "null")
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<T>(Body);
            }

            public IFormCollection Form => Http.Request.HasFormContentType ? Http.Request.Form : null;

            public JObject ReadObject() => string.IsNullOrWhiteSpace(Body) || Body.Trim() == "null" ? new JObject() : JObject.Parse(Body);
        }

        public static string ToJson(object value) => JsonConvert.SerializeObject(value, JsonSettings);

        /// <summary>Maps `/{version}/pattern` for an authorized user; the handler's result is the JSON body (null: `{}`).</summary>
        private void Api(string method, string pattern, Func<Call, object> handler, bool anonymous = false)
        {
            App.MapMethods("/{version}/" + pattern, new[] { method }, async (HttpContext http) =>
            {
                return Handle(http, await ReadBodyAsync(http), anonymous, handler);
            });
        }

        /// <summary>The body as text; a form (urlencoded or multipart) is read into Request.Form instead.</summary>
        private static async Task<string> ReadBodyAsync(HttpContext http)
        {
            if (http.Request.HasFormContentType)
            {
                await http.Request.ReadFormAsync();
                return "";
            }
            using (var reader = new StreamReader(http.Request.Body))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private IResult Handle(HttpContext http, string body, bool anonymous, Func<Call, object> handler)
        {
            lock (State)
            {
                var call = new Call { Http = http, Body = body };
                if (!anonymous)
                {
                    call.User = State.UserByAccessToken(http.Request.Headers["Authorization"].ToString());
                    if (call.User == null)
                    {
                        return Results.StatusCode(401);
                    }
                }
                try
                {
                    var result = handler(call);
                    string json = result switch
                    {
                        null => "{}",
                        string s => s,
                        JToken token => token.ToString(Formatting.None),
                        _ => ToJson(result)
                    };
                    json = json.Replace("\"/assets/", $"\"{http.Request.Scheme}://{http.Request.Host}/assets/");
                    return Results.Content(json, "application/json");
                }
                catch (ApiError error)
                {
                    return Results.Content(ErrorJson(error.Code, error.Message), "application/json");
                }
            }
        }

        public static string ErrorJson(int code, string message) =>
            ToJson(new IxbeLor.Core.Communication.BaseResponse
            {
                Error = new IxbeLor.Core.Communication.BaseResponse.ErrorData { ErrorCode = code, Message = message }
            });
    }
}
