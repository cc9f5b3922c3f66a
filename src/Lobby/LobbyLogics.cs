/*
 * Reacts to lobby server events. On game_joined it pushes the event back into WarpGate, corks it
 * and loads the scene named by the game's class name plus "Room". Lobby errors and refused observe
 * requests are shown in a message box.
 */
using System.Net.Sockets;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class LobbyLogics : MonoBehaviour
    {
        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName) {
            case "game_joined":
                Accio.WarpGate.PushBack(ev);
                Accio.WarpGate.Cork();
                Application.LoadLevel(new GameWrapper(ev.Arg).ClassName + "Room");
                break;
            case "lobby_error": {
                string text;
                // Known error codes map to fixed messages; any other code is shown as its raw
                // text.
                switch (ev.Arg.As<string>()) {
                case "cant_join_game":
                    text = "无法加入游戏！";
                    break;
                case "banned":
                    text = "已经被请离，不能再次进入";
                    break;
                case "maoyu_limitation":
                    text = "您现在是毛玉（试玩玩家），不能这样做。\n毛玉只能玩练习模式和KOF模式。";
                    break;
                default:
                    text = ev.Arg.As<string>();
                    break;
                }
                Accio.MessageBox.Show(text, "OK", null);
                break;
            }
            case "observe_refused":
                Accio.MessageBox.Show(ev.Arg.As<string>() + " 回绝了你的旁观请求", "OK", null);
                break;
            }
        }
    }
}
