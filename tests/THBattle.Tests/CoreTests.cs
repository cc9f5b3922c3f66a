// Tests of J1-J3: the event pump, the commands to the executive, the landing page.
using System.IO;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;
using Xunit;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so these tests take turns with the
    /// shared game host. Each test puts back the scene, the static switches and the objects it
    /// changed, so the next test starts from the lobby again.
    /// </summary>
    [Collection("host")]
    public class CoreTests
    {
        [Fact]
        public void J1_EventsReachWatchers_CorkHoldsThemUntilTheNextLevel_PushBackFirst()
        {
            Lobby();
            var rec = Recorder();
            try {
                Do("py system('x', 1)");
                Do("py emit_game_event(None, 'g', 2)");
                Frames(1);
                // Both events were queued before a single frame ran, and they arrive in the order
                // they were emitted. The system event's name is prefixed with "Lobby:" and the
                // game event's name with "game:".
                Assert.Equal(new[] { "Lobby:x", "game:g" }, rec.Got);
                rec.Got.Clear();
                // While the gate is corked, events emitted from Python stay queued. The empty list
                // after three frames shows that none of them got through.
                Accio.WarpGate.Cork();
                Do("py system('a'); system('b')");
                Frames(3);
                Assert.Empty(rec.Got);
                // Each pushed-back event goes ahead of everything queued, including the event
                // pushed back before it. That gives the expected order p2, p1, then the corked a
                // and b.
                Accio.WarpGate.PushBack(new SystemEvent("p1", null));
                Accio.WarpGate.PushBack(new SystemEvent("p2", null));
                // Loading a level releases the cork, and one frame is then enough to deliver all
                // four events.
                Application.LoadLevel("Lobby");
                Frames(1);
                Assert.Equal(new[] { "Lobby:p2", "Lobby:p1", "Lobby:a", "Lobby:b" }, rec.Got);
            } finally {
                // The recorder is destroyed even when an assertion fails, so it cannot keep
                // collecting events during later tests.
                Object.Destroy(rec.gameObject);
            }
        }

        [Fact]
        public void J2_EveryCommandReachesTheExecutive_AccountAndTextAsset()
        {
            Lobby();
            var w = Accio.WarpGate;
            string connected = null;
            // Out collects the text logged while the lambda runs. Each command must leave its own
            // "[executive] ..." line in it, and Connect must also return "success".
            var log = Out(() => {
                connected = w.Connect("127.0.0.1", 9999);
                w.Disconnect();
                w.Authenticate("tester", "secret");
                w.GetLobbyInfo();
                w.QuickStartGame();
                w.CreateGame("Duel", "j2", true);
                w.ChangeLocation(1);
                w.SetGameParam("k", 3);
                w.GetReady();
                w.CancelReady();
                w.InviteUser(7);
                w.KickUser(8);
                w.ObserveGrant(10, true);
                w.QueryGameInfo(12);
                w.Chat("hi");
                w.Speaker("yo");
                // current_game is called on the Python module while the lock from WithGIL is held,
                // and its result is passed to Ignite. Only the "ignite(<Duel #" prefix of that log
                // line is matched below.
                using (w.WithGIL())
                    w.Ignite(PythonEngine.ImportModule("client.unity.warpgate").InvokeMethod("current_game"));
                w.ExitGame();
                w.JoinGame(5);
                w.ObserveUser(9);
                w.InviteGrant(11, false);
            });
            // Empties the Python list _events in place, once all the commands have run.
            Do("py del _events[:]");
            Assert.Equal("success", connected);
            foreach (var c in new[] { "connect_server('127.0.0.1', 9999)", "disconnect()", "auth('tester', 'secret')",
                "get_lobbyinfo()", "quick_start_game()", "create_game('Duel', 'j2', True)", "change_location(1)",
                "set_game_param('k', 3)", "get_ready()", "cancel_ready()", "invite_user(7)", "kick_user(8)",
                "observe_grant(10, True)", "query_gameinfo(12)", "chat('hi')", "speaker('yo')", "ignite(<Duel #",
                "exit_game()", "join_game(5)", "observe_user(9)", "invite_grant(11, False)" })
                Assert.Contains("[executive] " + c, log);

            var acc = w.GetAccount();
            Assert.Equal("tester", acc.Username);
            // The user id is compared as text with what Python prints for me.userid.
            Assert.Equal(PyOut("me.userid"), acc.UserId.ToString());

            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "j2.txt"), "hello j2");
            // Pointing Resources.Root at a fresh temp directory makes GetTextAsset read j2.txt
            // from there. A name with no file gives null instead of an exception. The root is
            // reset in finally so later tests do not read from this directory.
            Resources.Root = dir;
            try {
                using (w.WithGIL()) {
                    // GetTextAsset returns a Python object that is read with As<string>, so both
                    // calls stay inside the GIL scope.
                    Assert.Equal("hello j2", WarpGateController.GetTextAsset("j2").As<string>());
                    Assert.Null(WarpGateController.GetTextAsset("missing"));
                }
            } finally {
                Resources.Root = null;
            }
        }

        [Fact]
        public void J3_LandingDownloadedBothZipsAndStartedTheGate()
        {
            // The interpreter archive always has the same file name. The logic archive is named
            // after GameVersion.VersionString. Both live in HostFixture.DataPath.
            Assert.Equal(Path.Combine(HostFixture.DataPath, "python27.zip"), WarpGateController.InterpreterZipPath);
            Assert.Equal(Path.Combine(HostFixture.DataPath, GameVersion.VersionString + ".zip"), WarpGateController.LogicZipPath);
            Assert.True(File.Exists(WarpGateController.InterpreterZipPath) && File.Exists(WarpGateController.LogicZipPath));
            // The test loads no level itself. It only checks what the landing left behind: both
            // files on disk, both components enabled, a GIL state, and "tester" signed in.
            Assert.True(Accio.WarpGate.GetComponent<Accio>().enabled && Accio.WarpGate.enabled);
            Assert.NotNull(WarpGateController.GilState.Instance);
            Assert.Equal("tester", Accio.WarpGate.GetAccount().Username);
        }

        [Fact]
        public void J3_FailedDownloadIsNotKept()
        {
            var version = GameVersion.VersionString;
            var logic = WarpGateController.LogicZipPath;
            // With ZipsMissing set, the download of the archive for the changed version is
            // expected to fail.
            WebServer.ZipsMissing = true;
            try {
                GameVersion.VersionString = "j3-missing";
                Application.LoadLevel("Landing");
                var path = Path.Combine(HostFixture.DataPath, "j3-missing.zip");
                // Waits up to 100 frames for Landing to switch LogicZipPath to the new name. The
                // path is adopted even though no file may exist behind it afterwards.
                for (int i = 0; i < 100 && WarpGateController.LogicZipPath != path; i++)
                    Frames(1);
                Assert.Equal(path, WarpGateController.LogicZipPath);
                Assert.False(File.Exists(path));
            } finally {
                // Landing goes no further: the gate it would start is already open.
                Application.LoadLevel("Lobby");
                WebServer.ZipsMissing = false;
                GameVersion.VersionString = version;
                // LogicZipPath is restored as well, because Landing overwrote it.
                WarpGateController.LogicZipPath = logic;
                Lobby();
            }
        }

        [Fact]
        public void J3_BadConnectivityShownAndNothingLoads()
        {
            // With the web server offline, the BadConnectivity object is expected to be active
            // after 60 frames. The scene is still Landing 40 frames later, so nothing loaded.
            WebServer.Offline = true;
            try {
                Application.LoadLevel("Landing");
                Frames(60);
                Assert.True(Find("Landing/BadConnectivity").activeSelf);
                Frames(40);
                Assert.Equal("Landing", Application.loadedLevelName);
            } finally {
                WebServer.Offline = false;
                Lobby();
            }
        }
    }
}
