/*
 * Responds to system events for the game scene. Only leaving the game, by fleeing or a normal
 * exit, does anything: it calls Accio.WarpGate.Cork() and then loads the Lobby scene. All other
 * listed events, and any unlisted ones, are ignored.
 */
using static Accio;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class GameArea : MonoBehaviour
    {
        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName)
            {
                case "game_joined":
                    break;
                case "fleed":
                case "game_left":
                    // Cork is called before the scene change, so it takes effect before the Lobby
                    // level loads.
                    Accio.WarpGate.Cork();
                    Application.LoadLevel("Lobby");
                    break;
                case "observe_request":
                case "observe_enter":
                case "observe_leave":
                case "client_game_finished":
                    break;
            }
        }
    }
}
