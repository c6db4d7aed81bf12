using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using SolneVo;
using SolneVo.Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolneVo.Tests
{
    // One test's world: both stand-in servers on loopback, the player started as the example starts it,
    // and a second player running the same start in a load context of its own.
    public sealed class Harness : IDisposable
    {
        public readonly SolneVoServer.Server Web = new SolneVoServer.Server(0, null);
        public readonly SmartFoxServer.Server Fox = new SmartFoxServer.Server(0);
        public readonly List<string> Logs = new List<string>();
        public Player Player;
        public SecondPlayer Other;
        /// <summary>
        /// A fresh Guid per harness keeps each test's data directories apart. Dispose deletes the
        /// whole tree.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "solnevo-tests", Guid.NewGuid().ToString("N"));

        public Harness()
        {
            Web.Start();
            Fox.Start();
            // Logged is static and outlives the harness, so Dispose must unsubscribe or later
            // tests would log into this list.
            Engine.Logged += Logs.Add;
        }

        public string[] Args(string name)
        {
            // The trailing slash is trimmed from the server URL.
            return new[] { "--data", Path.Combine(root, name), "--server", Web.Url.TrimEnd('/'), "--smartfox", "127.0.0.1:" + Fox.Port, "--debug", "on" };
        }

        // The SDK's start; settings are the scene's, set before its first frame
        public void Start(Action<SolneVoSettings> settings = null)
        {
            Player = new Player(Args("player"));
            // Start runs no frame, so settings changed here are in place before the scene's first
            // frame.
            SolneVoSettings scene = SDK_Manager.Instance.settings;
            // Short matches keep match tests within Until's default 20 seconds.
            scene.matchSeconds = 5;
            if (settings != null)
            {
                settings(scene);
            }
        }

        public void LogIn(string username, string password)
        {
            if (Player == null)
            {
                // LogIn starts the player itself when the test has not.
                Start();
            }
            Until(() => Menu("login").gameObject.activeSelf);
            Do("type username " + username);
            Do("type password " + password);
            Do("press login OnLogin");
            // back once SmartFox's login is answered and the player is in the lobby, so that a match started next is not reset by it
            Expect(() => SDK_Manager.Instance.isLoggedIn && Menu("main").gameObject.activeSelf && InLobby(SDK_Manager.Instance.memberID.ToString()));
        }

        public void Do(string command)
        {
            Player.Do(command);
        }

        // Runs frames (game time 20 ms each, about a tenth of that in real time) until the condition holds
        public bool Until(Func<bool> condition, float seconds = 20)
        {
            // Each pass is one 20 ms frame for both players. The default 20 seconds is about 1000
            // frames, and Wait(1) is about 50.
            for (float time = 0; time < seconds; time += 0.02f)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(2);
                Player.Step(0.02f);
                if (Other != null)
                {
                    Other.Step(0.02f);
                }
            }
            // The condition gets one last check after the final frame.
            return condition();
        }

        // Asserts that the condition comes to hold while the frames run
        public void Expect(Func<bool> condition)
        {
            // On failure the message shows both players' screens.
            Assert.True(Until(condition), Player.Screen() + (Other == null ? string.Empty : "\n" + Other.Screen()));
        }

        public void Wait(float seconds)
        {
            Until(() => false, seconds);
        }

        public static Menu Menu(string name)
        {
            return Engine.AllObjects().First(go => go.name == name && go.GetComponent<Menu>() != null).GetComponent<Menu>();
        }

        public static bool Showing(Text text)
        {
            return text.IsActive();
        }

        // The result screen shows this text
        public static bool Placed(string cash)
        {
            return PlacedMenu.Instance.isActiveAndEnabled && Showing(PlacedMenu.Instance.cash) && PlacedMenu.Instance.cash.text == cash;
        }

        // The player is in the lobby room and sees member mid online, itself or another (the player's room is a private field)
        public static bool InLobby(string mid)
        {
            // This is read by reflection, so renaming the private field breaks every LogIn.
            object room = typeof(MultiplayerManager).GetField("currentRoom", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(MultiplayerManager.Instance);
            return "The Lobby".Equals(room) && MultiplayerManager.Instance.IsOnline(mid);
        }

        public static string Message
        {
            get { return Alerts.Instance.genericMessage.IsActive() ? Alerts.Instance.genericMessage.text : null; }
        }

        public SecondPlayer LogInOther(string username, string password)
        {
            Other = new SecondPlayer(Args("other"));
            Until(() => Other.Screen().StartsWith("menus: login"));
            Other.Do("type username " + username);
            Other.Do("type password " + password);
            Other.Do("press login OnLogin");
            // the player sees the other in the lobby
            Assert.True(Until(() => Other.Screen().StartsWith("menus: main") && InLobby(Other.Sdk("memberID").ToString())), Other.Screen());
            return Other;
        }

        public void Dispose()
        {
            Engine.Logged -= Logs.Add;
            // Engine statics are shared by all tests, which therefore run one at a time, and they
            // are reset so the next test starts clean.
            Engine.Reset();
            if (Other != null)
            {
                Other.Dispose();
            }
            Fox.Dispose();
            Web.Dispose();
            // A file still held open only leaves the temporary directory behind, without failing
            // the test.
            try
            {
                Directory.Delete(root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    // The second player: the example's Player with its own copy of the engine and the SDK, so that its statics are its own
    public sealed class SecondPlayer : IDisposable
    {
        /// <summary>
        /// These assemblies are loaded into the second context. Resolving serves their references
        /// to each other from that same context, so the second player never binds to the default
        /// context's engine or SDK.
        /// </summary>
        static readonly string[] own = { "UnityEngine", "Plugins", "Sfs2X", "SolneVo", "Example" };
        readonly AssemblyLoadContext context = new AssemblyLoadContext("second player");
        readonly object player;

        public SecondPlayer(string[] args)
        {
            context.Resolving += (c, name) => own.Contains(name.Name) ? c.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
            foreach (string name in own)
            {
                // They are loaded up front so Type can find them in context.Assemblies.
                context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
            }
            player = Activator.CreateInstance(Type("Example", "SolneVo.Example.Player"), new object[] { args });
            // The match length matches what Start gives the first player.
            Settings("matchSeconds", 5);
        }

        Type Type(string assembly, string name)
        {
            return context.Assemblies.First(a => a.GetName().Name == assembly).GetType(name);
        }

        object Call(string method, params object[] args)
        {
            return player.GetType().GetMethod(method).Invoke(player, args);
        }

        public void Do(string command)
        {
            Call("Do", command);
        }

        public void Step(float deltaTime)
        {
            Call("Step", deltaTime);
        }

        public string Screen()
        {
            return (string)Call("Screen");
        }

        // A field of the second player's SDK_Manager, or of its settings ("settings.name")
        public object Sdk(string field)
        {
            object target = Type("SolneVo", "SolneVo.SDK_Manager").GetField("Instance").GetValue(null);
            foreach (string name in field.Split('.'))
            {
                // Each dot-separated part is read as a public instance field of the previous
                // value.
                target = target.GetType().GetField(name).GetValue(target);
            }
            return target;
        }

        public void Settings(string field, object value)
        {
            object settings = Sdk("settings");
            settings.GetType().GetField(field).SetValue(settings, value);
        }

        public void Dispose()
        {
            // This resets the second context's own Engine, not the one the test assembly sees.
            Type("UnityEngine", "UnityEngine.Engine").GetMethod("Reset").Invoke(null, null);
        }
    }
}
