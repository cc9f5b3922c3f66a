/*
 * Manages the player's hand as card sprites inside a CardArea. It handles selection toggling,
 * lookup by SyncId, listing selected cards, and rebuilding from the card, shown-card and equip
 * lists. A selected sprite is raised 20 units through LocationShift, and the area is repositioned
 * so the shift shows. Clicks toggle selection and forward an OnCardClick event to the parent.
 * Rebuild replaces the sprites and flags shown and equip cards by matching Python object handles.
 */
using System;
using System.Linq;
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.OperationZone
{
    [RequireComponent(typeof(CardArea))]
    public class HandCardArea : MonoBehaviour
    {
        public GameUI GameUi;
        private CardArea _cardArea;

        void Start()
        {
            _cardArea = GetComponent<CardArea>();
        }

        void OnCardClick(CardSprite cs)
        {
            // The Reposition after toggling applies the new offset on screen.
            SetSelected(cs, !cs.Selected);
            GetComponent<CardArea>().Reposition();
            GameUIEventSink.Propagate(transform.parent, "OnCardClick", cs);
        }

        public void ClearSelection()
        {
            foreach (var i in GetComponentsInChildren<CardSprite>())
            {
                SetSelected(i, false);
            }
            GetComponent<CardArea>().Reposition();
        }

        public void SetSelected(CardProxy c, bool sel)
        {
            // Sprites are matched by SyncId rather than by proxy instance. If none matches,
            // nothing changes, but the area is still repositioned.
            var cs = GetComponentsInChildren<CardSprite>().FirstOrDefault(i => i.Card.SyncId == c.SyncId);
            if (cs != null)
            {
                SetSelected(cs, sel);
            }
            _cardArea.Reposition();
        }

        private void SetSelected(CardSprite cs, bool sel)
        {
            cs.Selected = sel;
            cs.LocationShift = new Vector3(0, sel ? 20 : 0, 0);
        }

        public CardProxy[] GetSelectedCards()
        {
            // Passing true includes inactive children, so selected cards under a hidden object
            // still count. The other lookups in this class skip inactive children.
            return GetComponentsInChildren<CardSprite>(true).Where(cs => cs.Selected).Select(cs => cs.Card).ToArray();
        }

        void OnEnable()
        {
            // Unity calls OnEnable before Start, so _cardArea is already set here before the first
            // use.
            _cardArea = GetComponent<CardArea>();
            _cardArea.RepositionNow = true;
        }

        public void Rebuild(CardProxy[] cards, CardProxy[] shownCards, CardProxy[] equips)
        {
            // Sprites are supplied in this order: hand cards, then shown cards, then equips.
            _cardArea.UpdateSprites(cards.Concat(shownCards).Concat(equips).ToArray());

            using (Accio.WarpGate.WithGIL())
            {
                // Handles compare the identity of the underlying Python objects. A card present in
                // both the shown and equip lists gets both flags.
                var shownCardHandles = (from c in shownCards select c.Raw.Handle).ToArray();
                var equipHandles = (from c in equips select c.Raw.Handle).ToArray();
                foreach (var cs in _cardArea.Sprites)
                {
                    var h = cs.Card.Raw.Handle;
                    cs.Shown = shownCardHandles.Contains(h);
                    cs.IsEquip = equipHandles.Contains(h);
                }
                _cardArea.RepositionNow = true;
            }
        }
    }
}
