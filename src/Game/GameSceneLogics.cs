/*
 * Clears the default and game danmaku histories when the game scene starts. On game_left or fleed
 * it corks the WarpGate and loads the Lobby level. On client_game_finished it stores the event's
 * argument in ResultPanel.LastGame.
 */
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Common;

namespace THBattle.Scene.Game
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class GameSceneLogics : MonoBehaviour
    {
        void Start()
        {
            Danmaku.ClearDanmakuHistory("default");
            Danmaku.ClearDanmakuHistory("game");
        }

        void OnSystemEvent(SystemEvent ev)
        {
            switch(ev.EventName)
            {
                case "game_left":
                case "fleed":
                    Accio.WarpGate.Cork();
                    Application.LoadLevel("Lobby");
                    break;

                case "client_game_finished":
                    ResultPanel.LastGame = ev.Arg;
                    break;
            }
        }
    }
}
