/*
 * Renders a player's equipped cards onto six fixed UILabels, one per equipment category. Set hides
 * every label first, then, inside an Accio.WarpGate.WithGIL scope, routes each card to a label by
 * its EquipmentCategory string and fills that label with Format's text. Format builds NGUI markup:
 * the LabelColor tag, then a bold suit symbol and rank, then the card name.
 */
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    public class Equips : MonoBehaviour
    {
        public UILabel OffensiveUfo;
        public UILabel DefensiveUfo;
        public UILabel Shield;
        public UILabel Weapon;
        public UILabel Accessory;
        public UILabel Special;
        /// <summary>
        /// NGUI colour tag put in front of every formatted card; it must stay a valid [RRGGBB] tag
        /// or it shows as plain text.
        /// </summary>
        public string LabelColor = "[000000]";

        string Format(CardProxy card)
        {
            string s = string.Empty;
            // An unknown suit leaves s empty, so only the rank is shown in bold.
            if (card.Suit == CardSuit.Spade)
            {
                s = "♠";
            }
            else if (card.Suit == CardSuit.Heart)
            {
                s = "♥";
            }
            else if (card.Suit == CardSuit.Club)
            {
                s = "♣";
            }
            else if (card.Suit == CardSuit.Diamond)
            {
                s = "♦";
            }
            // Rank indexes the string directly: 1 gives "A", 12 gives "Q", 13 gives "K". 10 is
            // handled on its own because "10" is two characters; index 10 holds only a filler.
            // Rank must lie in 0..13 or Substring throws.
            var rank = card.Rank == 10 ? "10" : "0A23456789_JQK".Substring(card.Rank, 1);
            return string.Format("{0}[b]{1}{2}[/b] {3}", LabelColor, s, rank, card.Name);
        }

        public void Set(CardProxy[] equips)
        {
            // All six labels are hidden first, so a slot whose card has left the equips array does
            // not keep showing it.
            OffensiveUfo.gameObject.SetActive(false);
            DefensiveUfo.gameObject.SetActive(false);
            Shield.gameObject.SetActive(false);
            Weapon.gameObject.SetActive(false);
            Accessory.gameObject.SetActive(false);
            Special.gameObject.SetActive(false);
            using (Accio.WarpGate.WithGIL())
            {
                // If two cards share a category, the later one overwrites the label text; any
                // unknown category goes to Special.
                foreach (var i in equips)
                {
                    UILabel l;
                    switch (i.EquipmentCategory)
                    {
                        case "redufo":
                            l = OffensiveUfo;
                            break;
                        case "greenufo":
                            l = DefensiveUfo;
                            break;
                        case "shield":
                            l = Shield;
                            break;
                        case "weapon":
                            l = Weapon;
                            break;
                        case "accessories":
                            l = Accessory;
                            break;
                        default:
                            l = Special;
                            break;
                    }
                    l.gameObject.SetActive(true);
                    l.text = Format(i);
                }
            }
        }
    }
}
