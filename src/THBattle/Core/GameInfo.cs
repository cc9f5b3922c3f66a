/*
 * Turns runtime data objects into lobby views. PlayerInfo and GameInfo copy their values once in
 * Parse, while GameWrapper keeps the raw object and reads its attributes again on every property
 * access.
 */
namespace THBattle.Core {
    using System;
    using Python.Runtime;

    public enum PlayerState {
        Lobby,
        InRoomWait,
        Ready,
        InGame,
        Observing,
        Dropped,
        Fleed,
    }

    /// <summary>
    /// data = {'account': account data (see AccountInfo), 'state': 'inroomwait' ...}
    /// </summary>
    public class PlayerInfo {
        public AccountInfo Account { get; private set; }
        public PlayerState State { get; private set; }

        public static PlayerInfo Parse(PyObject data) {
            return new PlayerInfo {
                Account = AccountInfo.Parse(data["account"]),
                State = (PlayerState)Enum.Parse(typeof(PlayerState), data["state"].As<string>(), true),
            };
        }
    }

    /// <summary>
    /// A game mode class, or a game of that mode, as the lobby shows it.
    /// </summary>
    public class GameWrapper {
        public PyObject Raw { get; private set; }

        public GameWrapper(PyObject raw) {
            Raw = raw;
        }

        public string ClassName {
            get {
                // A mode class has its own __name__, while a game instance is resolved through
                // __class__, so both kinds give the mode class name.
                var cls = Raw.HasAttr("__name__") ? Raw : Raw._("__class__");
                return cls._("__name__").As<string>();
            }
        }

        /// <summary>
        /// Nothing is cached here, so every read fetches ui_meta from Raw again.
        /// </summary>
        public string Name { get { return Raw._("ui_meta")._("name").As<string>(); } }
        public string Logo { get { return Raw._("ui_meta")._("logo").As<string>(); } }
        public int PlayersRequired { get { return Raw._("n_persons").As<int>(); } }
    }

    /// <summary>
    /// data = {'id': 1, 'type': mode class name, 'name': room name, 'started': False, 'nplayers': 2}
    /// </summary>
    public class GameInfo {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public bool Started { get; private set; }
        public int NPlayers { get; private set; }
        public GameWrapper Meta { get; private set; }

        public static GameInfo Parse(PyObject data) {
            // The gamemodes mapping is imported on every Parse call, and Meta wraps the mode class
            // found under the 'type' value.
            var modes = PythonEngine.ImportModule("gamepack")._("gamemodes");
            return new GameInfo {
                Id = data["id"].As<int>(),
                Name = data["name"].As<string>(),
                Started = data["started"].As<bool>(),
                NPlayers = data["nplayers"].As<int>(),
                Meta = new GameWrapper(modes[data["type"]]),
            };
        }
    }
}
