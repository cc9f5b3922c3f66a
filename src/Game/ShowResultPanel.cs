/*
 * Spawns a result panel under Parent in one of two cases: on Start, for a game stored in
 * ResultPanel.LastGame, or when the client_game_finished event arrives with the game as its
 * argument. Both paths clear LastGame, so a stored result is shown only once.
 */
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;
using Utils = THBattle.Core.Utils;

namespace THBattle.Scene.Game
{
    public class ShowResultPanel : MonoBehaviour
    {
        public GameObject Parent;
        public GameObject ResultPanelPrefab;

        void Start()
        {
            using (WarpGate.WithGIL()) {
                if (ResultPanel.LastGame != null) {
                    Show(ResultPanel.LastGame);
                    ResultPanel.LastGame = null;
                }
            }
        }

        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName) {
                case "client_game_finished": {
                    using (WarpGate.WithGIL()) {
                        Show(ev.Arg);
                        ResultPanel.LastGame = null;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Both callers wrap this in the interpreter lock.
        /// </summary>
        void Show(PyObject g)
        {
            var instance = NGUITools.AddChild(Parent, ResultPanelPrefab);
            instance.GetComponent<ResultPanel>().Set(g);
        }
    }
}
