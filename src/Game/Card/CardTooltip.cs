/*
 * Fills a card tooltip: it shows the card in an embedded CardSprite, sets its converted
 * description in black text and re-normalizes widget depths.
 */
using UnityEngine;

namespace THBattle.Scene.Game.Card
{
    using Core;

    public class CardTooltip : MonoBehaviour
    {
        public CardSprite CardSprite;
        public UILabel Description;

        public void Set(CardProxy card)
        {
            CardSprite.Card = card;
            // The description code is converted to NGUI BBCode and wrapped in a black color tag,
            // [000000] … [-].
            Description.text = "[000000]" + Core.Utils.ThbCode2NguiBbCode(card.Description) + "[-]";
            StartCoroutine(Core.Utils.NormalizeDepth());
        }
    }
}
