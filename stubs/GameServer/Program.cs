// Stand-in for the game's backend server: `dotnet run --project stubs/GameServer` (address: appsettings.json `Urls` or `--urls`).
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace GameServerStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = GameServer.Create(null, null, args);
            server.App.Start();
            Console.WriteLine($"Game server stand-in listening on {server.Url}");
            server.App.WaitForShutdown();
        }
    }
}
