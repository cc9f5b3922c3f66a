/*
 * Fills a list with one CardRow per entry, then sizes a widget to fit the rows and asks the grid
 * to lay them out.
 */
using UnityEngine;

using THBattle.Scene.Game.InputHandler;

namespace THBattle.Scene.Game.Card
{
    using Core;

    public class CardRowList : MonoBehaviour
    {
        public struct RowItem
        {
            public CardProxy[] Cards;
            public string Name;
        }

        public UIWidget AdjustWidget;
        public UIGrid Grid;
        public GameObject RowPrefab;

        public void Set(RowItem[] rows)
        {
            foreach (var row in rows) {
                var go = NGUITools.AddChild(gameObject, RowPrefab);
                go.GetComponent<CardRow>().Set(row.Name, row.Cards);
            }

            // Height is the row count times the row prefab's height. Example: 3 rows of 40 give
            // 120.
            AdjustWidget.height = rows.Length * RowPrefab.GetComponent<UIWidget>().height;
            // Setting repositionNow makes the UIGrid arrange the new rows on its next update.
            Grid.repositionNow = true;
        }
    }
}
