/*
 * Keeps two lobby grids, started games and pending games, in step with the server's current_games
 * event. Pending cards whose game has started are moved to the started grid first. Each grid is
 * then reconciled against its Id-sorted games: unmatched cards are destroyed, new games get new
 * cards, and matched cards are refreshed.
 */
using System;
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;
using Utils = THBattle.Core.Utils;

namespace THBattle.Scene.Lobby
{
    public class GamesList : MonoBehaviour
    {
        public UIGrid StartedGamesGrid;
        public UIGrid PendingGamesGrid;

        public GameObject ItemPrefab;

        void UpdateGrid(GameInfo[] games, UIGrid grid)
        {
            var cards = grid.GetComponentsInChildren<GameListItem>();
            // MatchArray receives both arrays sorted by Id and an Id-difference comparer. The loop
            // below treats a null Key as a card without a game and a null Value as a game without
            // a card.
            Array.Sort(cards, (a, b) => a.Game.Id - b.Game.Id);
            var pairs = Utils.MatchArray(games, cards, (a, b) => a.Id - b.Game.Id);
            // remove cards that don't match any server game
            foreach (var i in pairs) {
                if (i.Key == null) {
                    NGUITools.Destroy(i.Value.gameObject);
                    continue;
                }
                if (i.Value == null) {
                    var child = NGUITools.AddChild(grid.gameObject, ItemPrefab);
                    child.GetComponent<GameListItem>().Game = i.Key;
                    continue;
                }
                i.Value.Game = i.Key;
            }
            // Repositioning is requested for the grid's next update rather than done here.
            grid.repositionNow = true;
            StartCoroutine(Utils.NormalizeDepth());
        }

        void OnSystemEvent(SystemEvent ev)
        {
            if (ev.EventName != "current_games") return;
            var targetGames = ev.Arg.Select(g => GameInfo.Parse(g)).ToArray();
            // Started games grid
            foreach (var card in PendingGamesGrid.GetComponentsInChildren<GameListItem>()) {
                var match = targetGames.FirstOrDefault(i => i.Id == card.Game.Id && i.Started);
                if (match == null) continue;
                // Moving the existing card lets UpdateGrid reuse it in the started grid instead of
                // destroying it and creating a new one.
                card.transform.parent = StartedGamesGrid.transform;
                NGUITools.MarkParentAsChanged(card.gameObject);
                StartedGamesGrid.repositionNow = true;
                PendingGamesGrid.repositionNow = true;
            }
            {
                var games = targetGames.Where(g => g.Started).ToArray();
                Array.Sort(games, (a, b) => a.Id - b.Id);
                UpdateGrid(games, StartedGamesGrid);
            }
            {
                var games = targetGames.Where(g => !g.Started).ToArray();
                Array.Sort(games, (a, b) => a.Id - b.Id);
                UpdateGrid(games, PendingGamesGrid);
            }
        }
    }
}
