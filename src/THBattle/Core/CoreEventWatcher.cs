namespace THBattle.Core {
    public enum CoreEventType {
        Game,
        System,
    }

    public delegate void CoreEventHandler(CoreEvent ev);
}

namespace THBattle {
    using static Accio;
    using Core;
    using UnityEngine;

    /// <summary>
    /// While it lives, sends OnGameEvent / OnSystemEvent with each event of the WarpGate to its own
    /// object.
    /// </summary>
    public class CoreEventWatcher : MonoBehaviour {
        void Awake() {
            WarpGate.GameEvent += OnGameEvent;
            WarpGate.SystemEvent += OnSystemEvent;
        }

        void OnDestroy() {
            WarpGate.GameEvent -= OnGameEvent;
            WarpGate.SystemEvent -= OnSystemEvent;
        }

        void OnGameEvent(CoreEvent ev) {
            SendMessage("OnGameEvent", ev, SendMessageOptions.DontRequireReceiver);
        }

        void OnSystemEvent(CoreEvent ev) {
            SendMessage("OnSystemEvent", ev, SendMessageOptions.DontRequireReceiver);
        }
    }
}
