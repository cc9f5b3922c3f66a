/*
 * Lists the players of one game so the user can pick whom to observe. Set stores the game id and
 * requests that game's info. The gameinfo reply for that id fills the existing ObserveUserItem
 * children in order and hides the extra ones.
 */
using System.Linq;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class ObservePanel : MonoBehaviour
    {
        public Transform Buttons;

        int _gid;

        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName) {
            case "gameinfo": {
                var g = ev.Arg;
                var gid = g[0].As<int>();
                if (gid != _gid) break;
                // Players who fled or dropped are not offered.
                var players = g[1].Select(p => PlayerInfo.Parse(p)).Where(p => p.State != PlayerState.Fleed && p.State != PlayerState.Dropped).ToArray();
                // Passing true includes inactive items, so slots hidden earlier can be reused.
                var watchers = GetComponentsInChildren<ObserveUserItem>(true);
                int i;
                for (i = 0; i < players.Length; i++) {
                    watchers[i].Set(players[i].Account);
                    watchers[i].gameObject.SetActive(true);
                }
                for (; i < watchers.Length; i++)
                    watchers[i].gameObject.SetActive(false);
                StartCoroutine(Utils.NormalizeDepth());
                break;
            }
            }
        }

        public void Set(int gameId)
        {
            _gid = gameId;
            Accio.WarpGate.QueryGameInfo(gameId);
        }
    }
}
