/*
 * Handles observation events for the local player's game. An observe_request asks the player in a
 * message box and sends the grant or refusal for that user id. observer_enter and observer_leave
 * post danmaku messages naming the observer.
 */
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class ObserveLogic : MonoBehaviour
    {
        public THBattle.Scene.Common.Danmaku Danmaku;

        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName) {
            case "observe_request": {
                // Arg holds the uid first, then the username.
                var uid = ev.Arg[0].As<int>();
                var uname = ev.Arg[1].As<string>();
                var msg = string.Format("玩家 {0} 希望旁观你的游戏，是否允许？\n旁观玩家可以看到你的手牌。", uname);
                Accio.MessageBox.Show(msg, "OKCancel", result => {
                    // Any answer other than OK is sent as a refusal.
                    Accio.WarpGate.ObserveGrant(uid, result == "OK");
                });
                break;
            }
            case "observer_enter": {
                var uid = ev.Arg[0].As<int>();
                var uname = ev.Arg[1].As<string>();
                // The third element names the player being watched.
                var panname = ev.Arg[2].As<string>();
                Danmaku.AddDanmaku(string.Format("[b][ff0000]>> [-][/b][0000ff]{0}[-][[9100ff]{1}[-]]趴在了[0000ff]{2}[-]身后", uname, uid, panname), "default");
                break;
            }
            case "observer_leave": {
                // Only the username at index 1 is used here.
                var uname = ev.Arg[1].As<string>();
                Danmaku.AddDanmaku(string.Format("[b][ff0000]>> [-][/b][0000ff]{0}[-]飘走了", uname), "default");
                break;
            }
            }
        }
    }
}
