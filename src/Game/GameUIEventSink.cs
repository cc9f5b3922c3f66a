/*
 * Routes a named message from a widget to the nearest ancestor with a GameUIEventSink; without
 * one, or without a receiver, nothing happens.
 */
using UnityEngine;

namespace THBattle.Scene.Game {
    public class GameUIEventSink : MonoBehaviour {
        public static void Propagate(Component start, string ev, object arg) {
            var sink = start.gameObject.GetComponentInParent<GameUIEventSink>();
            if (sink)
                sink.SendMessage(ev, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
