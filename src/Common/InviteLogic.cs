/*
 * Turns an "invite_request" system event into an OK/Cancel prompt and reports the player's answer
 * back. The event arguments supply the inviter tag, the game id and the mode name. The mode name
 * is turned into its display form by a Python helper, which is called while the GIL is held. The
 * chosen button becomes a yes/no grant for that game id.
 */
using System;

using UnityEngine;

using Python.Runtime;

namespace THBattle.Scene.Common
{
    using Common;
    using Core;

    [RequireComponent(typeof(CoreEventWatcher))]
    public class InviteLogic : MonoBehaviour
    {
        void OnSystemEvent(SystemEvent ev)
        {
            // Only "invite_request" is handled; any other event name passes through without
            // effect.
            switch(ev.EventName) {
            case "invite_request": {
                var tag = ev.Arg[1].As<String>();
                var gid = ev.Arg[2].As<int>();
                var mode = ev.Arg[3].As<String>();
                using (Accio.WarpGate.WithGIL()) {
                    var m = PythonEngine.ImportModule("gamepack.thb.unityhelpers.game");
                    // The raw mode name is handed to the Python helper modename2display, and the
                    // string it returns replaces it for display.
                    mode = m.InvokeMethod("modename2display", new PyObject[] {
                            new PyString(mode)
                    }).As<String>();
                }
                var t = string.Format("{0} 邀请你一起玩 {1} 模式", tag, mode);
                Accio.MessageBox.Show(t, "OKCancel", result => {
                    // Only the "OK" result grants the invite; Cancel, or any other result, sends
                    // false for the same game id.
                    Accio.WarpGate.InviteGrant(gid, result == "OK");
                });
            } break;
            }
        }
    }
}
