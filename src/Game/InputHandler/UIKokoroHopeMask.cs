/*
 * Lets the player split cards from a Python input request between two NGUI grids, DeckTop and
 * WhatYouGot, by dragging them, then reports both groups back. ProcessUserInput fills DeckTop with
 * draggable card sprites, wires the shared confirm and cancel buttons, and starts a countdown
 * whose expiry calls Confirm. Whenever WhatYouGot is laid out again, SetConfirmValid re-checks the
 * suit rule and enables or disables Confirm. Confirm sorts each grid left to right, passes both
 * lists to the request's set_result, then finishes the request and ends the transaction. Cleanup
 * resets the buttons.
 */
using System;
using System.Linq;
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler
{
    public class UIKokoroHopeMask : UserInputHandler
    {
        public UIGrid DeckTop;
        public UIGrid WhatYouGot;
        public TimeoutCountDown CountDown;
        public GameObject CardPrefab;

        private Inputlet _ilet;

        void Start()
        {
            // Subscribing here means the suit rule is re-checked after every relayout of
            // WhatYouGot, such as after a card is dropped into it.
            WhatYouGot.onReposition += SetConfirmValid;
        }

        private void SetConfirmValid()
        {
            using (Accio.WarpGate.WithGIL())
            {
                var suits = (from i in WhatYouGot.GetComponentsInChildren<CardSprite>() select i.Card.Suit).ToArray();
                // An empty grid gives zero distinct suits, so Confirm is enabled only for a
                // non-empty single-suit group. Two hearts enable it; a heart and a spade do not.
                GameUi.CommonButtons.Confirm.isEnabled = suits.Distinct().Count() == 1;
            }
        }

        public override void ProcessUserInputStart(Inputlet ilet)
        {
        }

        public override void ProcessUserInput(Inputlet ilet)
        {
            _ilet = ilet;
            GameUi.CommonButtons.Connect(Confirm, Cancel);
            // Connect enables Confirm unconditionally, so this call re-applies the suit rule to
            // whatever WhatYouGot holds right now.
            SetConfirmValid();
            using (Accio.WarpGate.WithGIL())
            {
                var cards = ilet.Raw._("cards");
                for (int i = 0, l = cards.Length(); i < l; i++)
                {
                    var pc = cards[i];
                    var c = NGUITools.AddChild(DeckTop.gameObject, CardPrefab);
                    // The drag component is what lets the player move each new sprite from DeckTop
                    // to WhatYouGot.
                    NGUITools.AddMissingComponent<UIDragDropItem>(c);
                    var cs = c.GetComponent<CardSprite>();
                    cs.Card = new CardProxy(pc);
                }
                DeckTop.repositionNow = true;
            }

            CountDown.gameObject.SetActive(true);
            // When time runs out, the current arrangement is submitted through Confirm even if the
            // suit rule does not hold.
            CountDown.StartCountDown(ilet.Timeout, Confirm);
        }

        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value)
        {
        }

        public override void Feedback(string evtName, PyObject value)
        {
        }

        public override void Cleanup()
        {
            GameUi.CommonButtons.Reset();
        }

        private void Confirm()
        {
            using (Accio.WarpGate.WithGIL())
            {
                // sort by drag order
                Comparison<CardSprite> comparer = (a, b) => a.transform.localPosition.x.CompareTo(b.transform.localPosition.x);
                var deckTop = DeckTop.GetComponentsInChildren<CardSprite>();
                Array.Sort(deckTop, comparer);
                var whatYouGot = WhatYouGot.GetComponentsInChildren<CardSprite>();
                Array.Sort(whatYouGot, comparer);
                // Argument order matters: the DeckTop list goes first and the WhatYouGot list
                // second. An empty grid produces an empty list.
                var l1 = new PyList(deckTop.Select(i => i.Card.Raw).ToArray());
                var l2 = new PyList(whatYouGot.Select(i => i.Card.Raw).ToArray());
                _ilet.Raw.InvokeMethod("set_result", l1, l2);
                _ilet.Finish();
                GameInput.EndTransaction(Trans);
            }
        }

        private void Cancel()
        {
            using (Accio.WarpGate.WithGIL())
            {
                // Cancel finishes the request without calling set_result.
                _ilet.Finish();
                GameInput.EndTransaction(Trans);
            }
        }
    }
}
