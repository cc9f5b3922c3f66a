/*
 * Lets the player spread cards from a Python input request between a DeckTop grid and a DeckBottom
 * grid, and submits both orderings. Cards are spawned into DeckTop as draggable sprites. The
 * confirm button, the cancel button and the countdown expiry all call the same Confirm, so every
 * path submits the arrangement as it stands. Confirm sorts each grid by horizontal position,
 * passes the two lists to set_result, finishes the request and ends the transaction. Cleanup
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
    public class UIRanProphet : UserInputHandler
    {
        public UIGrid DeckTop;
        public UIGrid DeckBottom;
        public TimeoutCountDown CountDown;
        public GameObject CardPrefab;

        private Inputlet _ilet;

        public override void ProcessUserInputStart(Inputlet ilet)
        {
        }

        public override void ProcessUserInput(Inputlet ilet)
        {
            _ilet = ilet;
            using (Accio.WarpGate.WithGIL())
            {
                // Cancel is bound to Confirm too, so cancelling submits the current layout. No
                // validity check runs, so Confirm stays enabled as Connect leaves it.
                GameUi.CommonButtons.Connect(Confirm, Confirm);
                var cards = ilet.Raw._("cards");
                for (int i = 0, l = cards.Length(); i < l; i++)
                {
                    var pc = cards[i];
                    var c = NGUITools.AddChild(DeckTop.gameObject, CardPrefab);
                    NGUITools.AddMissingComponent<UIDragDropItem>(c);
                    var cs = c.GetComponent<CardSprite>();
                    cs.Card = new CardProxy(pc);
                }
                // Setting repositionNow asks the grid to lay out the newly added children.
                DeckTop.repositionNow = true;
            }

            CountDown.gameObject.SetActive(true);
            // Expiry also submits whatever arrangement is on screen at that moment.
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
                var deckBottom = DeckBottom.GetComponentsInChildren<CardSprite>();
                Array.Sort(deckBottom, comparer);
                var l1 = new PyList(deckTop.Select(i => i.Card.Raw).ToArray());
                // The DeckTop list is the first argument and the DeckBottom list the second. If
                // every card was left in DeckTop, the second list is empty.
                var l2 = new PyList(deckBottom.Select(i => i.Card.Raw).ToArray());
                _ilet.Raw.InvokeMethod("set_result", l1, l2);
                _ilet.Finish();
                GameInput.EndTransaction(Trans);
            }
        }
    }
}
