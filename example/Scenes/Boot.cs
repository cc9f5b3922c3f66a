// Example host: registers every scene with the engine stand-in and holds the command-line options.
using UnityEngine;

namespace Example
{
    public static class Boot
    {
        /// <summary>
        /// Holds the defaults that Program overwrites from --server, --user and --password.
        /// </summary>
        public class Settings
        {
            public string Host = "127.0.0.1";
            public int Port = 9999;
            public string User = "tester";
            public string Password = "secret";
        }

        /// <summary>
        /// One shared instance that Program fills before any scene is built.
        /// </summary>
        public static Settings Options = new Settings();

        /// <summary>
        /// Modes and Seats pair up by index. Each pair registers a scene named mode plus "Room",
        /// for example "DuelRoom" with 2 seats.
        /// </summary>
        public static readonly string[] Modes = { "Identity", "Faith", "Duel" };
        public static readonly int[] Seats = { 5, 6, 2 };

        public static void RegisterAll()
        {
            EngineHost.RegisterScene("Landing", LandingScenes.BuildLanding);
            EngineHost.RegisterScene("ServerSelect", LandingScenes.BuildServerSelect);
            EngineHost.RegisterScene("Lobby", LobbyScene.Build);
            for (int i = 0; i < Modes.Length; i++) {
                // Copies into loop-local variables so each lambda captures its own mode and seat
                // count rather than the shared i.
                string mode = Modes[i];
                int seats = Seats[i];
                EngineHost.RegisterScene(mode + "Room", () => RoomScene.Build(mode, seats));
            }
        }
    }
}
