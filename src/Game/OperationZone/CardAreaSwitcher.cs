/*
 * Each click flips the active state of Hand and Equips independently, so if one starts shown and
 * the other hidden, they swap on every click.
 */
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.OperationZone
{
    public class CardAreaSwitcher : MonoBehaviour
    {
        public GameObject Hand;
        public GameObject Equips;

        void OnClick()
        {
            Hand.SetActive(!Hand.activeSelf);
            Equips.SetActive(!Equips.activeSelf);
        }
    }
}
