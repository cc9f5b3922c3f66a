/*
 * Defines the core event category and handler type, plus a component that relays WarpGate game and
 * system events to its own GameObject through SendMessage. It subscribes in Awake and unsubscribes
 * in OnDestroy so a destroyed object is never called.
 */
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
            WarpGate.GameEvent += ForwardGameEvent;
            WarpGate.SystemEvent += ForwardSystemEvent;
        }

        void OnDestroy() {
            WarpGate.GameEvent -= ForwardGameEvent;
            WarpGate.SystemEvent -= ForwardSystemEvent;
        }

        void ForwardGameEvent(CoreEvent ev) {
            // DontRequireReceiver means an object with no OnGameEvent method ignores the event
            // silently instead of logging an error.
            SendMessage("OnGameEvent", ev, SendMessageOptions.DontRequireReceiver);
        }

        void ForwardSystemEvent(CoreEvent ev) {
            SendMessage("OnSystemEvent", ev, SendMessageOptions.DontRequireReceiver);
        }
    }
}
