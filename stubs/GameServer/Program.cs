// Stand-in for the game's backend server: `dotnet run --project stubs/GameServer` (address: appsettings.json `Urls` or `--urls`).
namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            GameServer.Create(null, null, args).App.Run();
        }
    }
}
