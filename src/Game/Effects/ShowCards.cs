/*
 * Briefly shows the cards a character has revealed. One CardSprite is created per card in a grid,
 * and the widget is sized to fit them in one row. The title is set to the character's name
 * followed by a fixed suffix, and the object is destroyed after a time that grows with the number
 * of cards.
 */
using static Accio;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game.Effects
{
    public class ShowCards : MonoBehaviour
    {
        public UILabel Title;
        public UIGrid Cards;
        public GameObject CardSpritePrefab;

        public void Set(CharacterProxy character, CardProxy[] cards)
        {
            foreach (var i in cards)
            {
                var o = NGUITools.AddChild(Cards.gameObject, CardSpritePrefab);
                var s = o.GetComponent<CardSprite>();
                s.Card = i;
            }
            var p = GetComponent<UIWidget>();
            // Width is one cell per card, e.g. 3 cards with cellWidth 100 give 300.
            p.width = (int)(Cards.cellWidth * cards.Length);
            p.height = (int)Cards.cellHeight;
            Cards.repositionNow = true;

            Title.text = character.CharacterName + "展示的牌";

            StartCoroutine(Utils.NormalizeDepth());
            // Display time is 0.5 s plus 1.2 s per card: 3 cards stay up for 4.1 s.
            StartCoroutine(Utils.DestroyAfter(gameObject, 0.5f + 1.2f * cards.Length));
        }
    }
}
