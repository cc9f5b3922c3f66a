/*
 * Displays one card: the card image, a suit icon and a rank glyph. It also shows flags for
 * graying, a shown-card tag and an equipment tag. Setting Card refreshes all visuals through
 * UpdateCardInfo, which CardArea also calls to pick up changed card data. A click is propagated as
 * OnCardClick. Hovering adds a CardTooltip under the "Tooltip" input position, and the tooltip is
 * destroyed when hover ends or this sprite is destroyed.
 */
using System.Linq;

using UnityEngine;

namespace THBattle.Scene.Game.Card
{
    using InputHandler;
    using Core;

    [RequireComponent(typeof (UISprite))]
    public class CardSprite : MonoBehaviour
    {
        public UISprite NumberSprite;
        public UISprite SuitSprite;
        public GameObject ShownCardTag;
        public GameObject EquipCardTag;
        public GameObject TooltipPrefab;

        CardProxy _card;
        bool _gray;
        GameObject _tooltip;

        /// <summary>
        /// An extra offset that CardArea adds to this card's grid slot; Migrate resets it to zero.
        /// </summary>
        public Vector3 LocationShift { get; set; }

        public bool Gray
        {
            get { return _gray; }
            set
            {
                _gray = value;
                // Gray tints the card body, number and suit to 66% brightness, and clearing it
                // restores plain white.
                var c = _gray ? new Color(0.66f, 0.66f, 0.66f, 1) : new Color(1, 1, 1, 1);
                GetComponent<UISprite>().color = c;
                NumberSprite.color = c;
                SuitSprite.color = c;
            }
        }

        public bool Shown
        {
            get { return ShownCardTag.activeSelf; }
            set { ShownCardTag.SetActive(value); }
        }

        public bool IsEquip
        {
            get { return EquipCardTag.activeSelf; }
            set { EquipCardTag.SetActive(value); }
        }

        public CardProxy Card
        {
            get { return _card; }

            set
            {
                _card = value;
                UpdateCardInfo();
            }
        }

        public bool Selected { get; set; }

        /// <summary>
        /// Expects Card to be set, since it reads suit, color, rank and image from the proxy.
        /// </summary>
        public void UpdateCardInfo()
        {
            var suit = _card.Suit;
            var color = _card.Color;
            var number = _card.Rank;

            switch (suit)
            {
                case CardSuit.Spade:
                    SuitSprite.spriteName = "suit_spade";
                    break;
                case CardSuit.Heart:
                    SuitSprite.spriteName = "suit_heart";
                    break;
                case CardSuit.Club:
                    SuitSprite.spriteName = "suit_club";
                    break;
                case CardSuit.Diamond:
                    SuitSprite.spriteName = "suit_diamond";
                    break;
                // Any suit other than the four listed clears the suit icon.
                default:
                    SuitSprite.spriteName = null;
                    break;
            }

            if (number != 0)
            {
                // The sprite name is a prefix chosen by color plus one character indexed by rank.
                // Example: a red rank 12 gives "cardnumR" + 'Q' = "cardnumRQ", and a black rank 1
                // gives "cardnumA".
                var spr = color == CardSuit.Red ? "cardnumR" : "cardnum";
                spr += "0A23456789_JQK"[number];
                NumberSprite.spriteName = spr;
            }
            else
            {
                // Rank 0 shows no number glyph.
                NumberSprite.spriteName = null;
            }

            GetComponent<UISprite>().spriteName = _card.Image;
        }

        void OnClick()
        {
            GameUIEventSink.Propagate(this, "OnCardClick", this);
        }

        void OnTooltip(bool show)
        {
            if (show)
            {
                // The tooltip parent is the GameInput position named "Tooltip", and First throws
                // if none is registered.
                var tooltip = FindObjectOfType<GameInput>().InputHandlerPositions
                                               .First(i => i.Name == "Tooltip").GameObject;
                _tooltip = NGUITools.AddChild(tooltip, TooltipPrefab);
                _tooltip.GetComponent<CardTooltip>().Set(_card);
            }
            else
            {
                NGUITools.Destroy(_tooltip);
            }
        }

        void OnDestroy()
        {
            // This removes a tooltip still open when the card is destroyed mid-hover.
            if (_tooltip != null)
                NGUITools.Destroy(_tooltip);
        }
    }
}
