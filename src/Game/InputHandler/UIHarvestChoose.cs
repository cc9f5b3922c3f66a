/*
 * Shows the transaction's shared pool of cards and lets each player in turn take one before a
 * timeout. Start creates one card sprite per card in the pool. The three ProcessUserInput
 * callbacks switch the prompt between waiting for another character and asking this player, and
 * ProcessUserInput starts the countdown through BeginSelection. A click sends the card through
 * set_card and finishes the inputlet, and Feedback greys out each card reported as taken.
 */
using System;
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    [RequireComponent(typeof(UIWidget))]
    public class UIHarvestChoose : UserInputHandler {
        public UIGrid Cards;
        public TimeoutCountDown CountDown;
        public GameObject CardPrefab;
        public UILabel Prompt;
        private Inputlet _ilet;

        void Start() {
            using (Accio.WarpGate.WithGIL()) {
                // The card pool comes from the transaction, not the inputlet, so it is built once
                // and shared by every player's turn.
                PyObject cardList = Trans.Raw._("cards");
                int nr = cardList.Length();

                for (int i = 0; i < nr; i++) {
                    PyObject card = cardList[i];
                    GameObject obj = NGUITools.AddChild(Cards.gameObject, CardPrefab);
                    obj.GetComponent<CardSprite>().Card = new CardProxy(card);
                    // Each new sprite is placed at z -10 relative to the grid.
                    obj.transform.localPosition = new Vector3(0, 0, -10);
                }
                // The grid lays out the cards on its next update rather than immediately.
                Cards.repositionNow = true;
                StartCoroutine(Utils.NormalizeDepth());
            }
        }

        private void BeginSelection() {
            CountDown.gameObject.SetActive(true);
            // On timeout the inputlet is finished with no card set, if still pending, and the
            // countdown is hidden.
            CountDown.StartCountDown(_ilet.Timeout, () => {
                if (_ilet != null) {
                    using (Accio.WarpGate.WithGIL()) {
                        _ilet.Finish();
                    }
                }
                EndSelection();
            });
            return;
        }

        /// <summary>
        /// Clearing _ilet is what makes later clicks return early in OnCardClick.
        /// </summary>
        private void EndSelection() {
            _ilet = null;
            CountDown.StopCountDown();
            CountDown.gameObject.SetActive(false);
        }

        private void OnCardClick(CardSprite cs) {
            if (_ilet == null) {
                return;
            }
            using (Accio.WarpGate.WithGIL()) {
                // Any clicked card is sent, including one already greyed out.
                _ilet.Raw.InvokeMethod("set_card", cs.Card.Raw);
                _ilet.Finish();
                EndSelection();
            }
        }

        public override void ProcessUserInputStart(Inputlet ilet) {
            using (Accio.WarpGate.WithGIL()) {
                Prompt.color = new Color(1, 1, 0.62f);
                // Names the acting character via its ui_meta char_name.
                Prompt.text = string.Format("等待{0}选择卡牌", ilet.Actor._("ui_meta")._("char_name").As<string>());
            }
        }

        public override void ProcessUserInput(Inputlet ilet) {
            _ilet = ilet;
            Prompt.text = "请你选择一张卡牌";
            Prompt.color = new Color(0.6f, 1, 1);
            BeginSelection();
        }

        /// <summary>
        /// Unlike the character chooser, the prompt is reset on every finish, including this
        /// player's own.
        /// </summary>
        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value) {
            Prompt.text = "等待其他玩家操作";
            Prompt.color = new Color(1, 1, 0.6f);
            _ilet = null;
        }

        public override void Feedback(string evtName, PyObject value) {
            if (evtName != "harvest_choose") {
                return;
            }
            using (Accio.WarpGate.WithGIL()) {
                // harvest_choose
                IntPtr handle = value.Handle;
                // First throws if no sprite holds that exact card object.
                Cards.GetComponentsInChildren<CardSprite>().First(cs => cs.Card.Raw.Handle == handle).Gray = true;
            }
        }

        public override void Cleanup() {
        }
    }
}
