/*
 * One labelled card row: Set writes the row name into Label and has CardArea rebuild its sprites
 * from the cards.
 */
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler {
    public class CardRow : MonoBehaviour {
        public CardArea CardArea;
        public UILabel Label;

        public void Set(string rowName, CardProxy[] cards) {
            Label.text = rowName;
            CardArea.UpdateSprites(cards);
        }
    }
}
