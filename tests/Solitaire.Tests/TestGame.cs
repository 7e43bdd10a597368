using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServerStub;
using UnityEngine;

namespace Solitaire.Tests
{
    /// <summary>
    /// The program as a user runs it: the game server stand-in in-process on a free port, the scene built by the
    /// start's own code pointed at it, and the player driven with its console commands.
    /// </summary>
    public sealed class TestGame : IDisposable
    {
        public GameServer Server { get; }

        public Player Player { get; private set; }

        private readonly string _scene;

        public TestGame(string scene = "Solitaire", string dataPath = null)
        {
            // With port 0 the system picks a free port; Url reports the real one.
            Server = GameServer.Create("http://127.0.0.1:0");
            // Off the player's main-thread context: the server's own awaits must not wait for a frame.
            System.Threading.Tasks.Task.Run(() => Server.StartAsync()).GetAwaiter().GetResult();
            Start.Scene.ServerUrl = Server.Url.TrimEnd('/');
            // the opponents' play on the server follows the player's clock, which `wait` advances
            DateTime start = DateTime.UtcNow;
            float startedAt = Time.realtimeSinceStartup;
            // For example, if `wait` advances the player's realtimeSinceStartup by 30 s, the
            // server's clock reads start plus 30 s, whatever the wall clock says.
            Server.State.Clock = () => start.AddSeconds(Time.realtimeSinceStartup - startedAt);
            // Passing a dataPath reuses device data; otherwise the device is new.
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "solitaire-tests", Path.GetRandomFileName());
            _scene = scene;
            Launch();
        }

        private void Launch()
        {
            // Both clears run before the scene is built, so the new start finds no managers or
            // handlers from the previous run.
            ResetSingletons();
            DropSceneSubscribers();
            Application.SetPersistentDataPath(DataPath);
            Player = new Player { RealTime = false, Output = TextWriter.Null };
            Player.Start(() => Start.Scene.Build(_scene));
        }

        /// <summary>The user quits the program and starts it again (same device data, same server).</summary>
        public void Restart()
        {
            Player.Quit();
            Player.Shutdown();
            // DataPath and Server are kept: the same device and the same server.
            Player.Reset();
            Launch();
        }

        public string DataPath { get; }

        /// <summary>
        /// A user who signed up as a guest and whose game onboarding the server then marks done (plus what
        /// <paramref name="onServer"/> sets) starts the program again and reaches the home screen.
        /// </summary>
        public static TestGame Returning(Action<User> onServer = null)
        {
            TestGame game = new TestGame();
            game.WaitFor("SignUpPopupController/view/applyButton");
            // The click is retried with waits until the server records that onboarding started,
            // for up to 60 s of player time.
            game.Player.WaitUntil(() =>
            {
                game.Do("wait 2");
                game.Do("click SignUpPopupController/view/applyButton");
                game.Do("wait 3");
                return game.Server.State.Users.Values.Any(u => u.OnboardingStarted);
            }, 60);
            User user = game.User;
            // This is set on the server's record, so the restarted program receives it.
            user.SolitaireOnboardingDone = true;
            onServer?.Invoke(user);
            game.Restart();
            game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/homeButton", 60);
            return game;
        }

        /// <summary>The one user the server holds.</summary>
        public User User => Server.State.Users.Values.Single();

        /// <summary>The SDK still holds the user inside a tournament: the game's post-game flow has not ended.</summary>
        public static bool InsideTournament => IxbeLor.Core.Common.LazySingleton<IxbeLor.Tournaments.Managers.TournamentsManager>.Instance.IsUserInsideTournament;

        public string Screen() => Player.Screen();

        public string Do(string command) => Player.Execute(command);

        /// <summary>Lets frames run until the screen shows <paramref name="text"/>; fails the test after <paramref name="seconds"/>.</summary>
        public string WaitFor(string text, float seconds = 15)
        {
            if (!Player.WaitUntil(() => Player.Screen().Contains(text), seconds))
            {
                throw new Xunit.Sdk.XunitException($"'{text}' not on screen after {seconds} s:\n{Player.Screen()}");
            }

            return Player.Screen();
        }

        public void Dispose()
        {
            Player.Quit();
            Player.Shutdown();
            Player.Reset();
            // The server stops last, after the player is down.
            System.Threading.Tasks.Task.Run(() => Server.StopAsync()).GetAwaiter().GetResult();
        }

        /// <summary>Static events (BoardView.ScoreUpdated ...) outlive the scene in one process; a new program start has no scene object subscribed.</summary>
        private static void DropSceneSubscribers()
        {
            // Open generic types are skipped because their static fields cannot be read.
            foreach (Type type in typeof(IxbeLor.Core.Common.LazySingleton<>).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                // Types whose static initializer throws are skipped.
                try
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                                 .Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly && !f.IsLiteral))
                    {
                        if (field.GetValue(null) is Delegate handlers)
                        {
                            // Only handlers targeting a Unity object, that is the old scene, are
                            // dropped. If none remain, Combine of an empty array leaves the field
                            // null.
                            field.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object)).ToArray()));
                        }
                    }
                }
                catch (TypeInitializationException)
                {
                }
            }
        }

        /// <summary>The SDK's LazySingleton managers live for the process; a new program start begins without them.</summary>
        private static void ResetSingletons()
        {
            foreach (Type type in typeof(IxbeLor.Core.Common.LazySingleton<>).Assembly.GetTypes())
            {
                // Base types are walked because the static field lives on the closed
                // LazySingleton<T> a manager derives from, one per T.
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    if (t.IsGenericType && !t.ContainsGenericParameters && t.GetGenericTypeDefinition() == typeof(IxbeLor.Core.Common.LazySingleton<>))
                    {
                        // A closed type without that field is left alone.
                        t.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, null);
                    }
                }
            }
        }
    }
}
