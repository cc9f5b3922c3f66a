/*
 * Lets the local player take one card from another player's card categories, or cancel, before a
 * timeout. ProcessUserInput stores the inputlet, connects Cancel, shows and starts the countdown,
 * then runs a Python snippet that groups the target's cards by the inputlet's categories. Each
 * non-empty group becomes a named row in the row list. A card click sends that card through
 * set_card and finishes the inputlet; Cleanup resets the shared buttons.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    public class UIChoosePeerCard : UserInputHandler {
        public CardRowList Rows;
        public TimeoutCountDown CountDown;
        private Inputlet _ilet;

        public void Cancel() {
            using (Accio.WarpGate.WithGIL()) {
                _ilet.Finish();
            }
        }

        public override void ProcessUserInputStart(Inputlet ilet) {
        }

        public override void ProcessUserInput(Inputlet ilet) {
            _ilet = ilet;

            // Only the cancel side of the shared buttons is connected; confirm gets null.
            GameUi.CommonButtons.Connect(null, Cancel);
            CountDown.gameObject.SetActive(true);
            // On timeout the inputlet is finished with no card and the transaction is ended.
            CountDown.StartCountDown(ilet.Timeout, () => {
                using (Accio.WarpGate.WithGIL()) {
                    ilet.Finish();
                    GameInput.EndTransaction(Trans);
                }
            });
            using (Accio.WarpGate.WithGIL()) {
                PyDict scope = new PyDict();
                scope["ilet"] = ilet.Raw;
                try {
                    // For each category name in ilet.categories the snippet pairs the display name
                    // from CardList.ui_meta.lookup with the target's cards in the attribute of
                    // that name, then drops pairs whose card list is empty.
                    PythonEngine.RunString(@"from gamepack.thb.cards import Card, CardList
lists = [(CardList.ui_meta.lookup[cat], list(getattr(ilet.target, cat))) for cat in ilet.categories]
lists = [i for i in lists if i[1]]", PythonEngine.CompileFlags.FileInput, scope, scope);
                } catch (PythonException e) {
                    Debug.LogError(e);
                    // Clears the pending Python error; the row list is left unchanged on failure.
                    Exceptions.Clear();
                    return;
                }

                // Each (name, cards) pair becomes one row, with every card wrapped in a CardProxy.
                CardRowList.RowItem[] rows =
                    scope["lists"].Select(i => new CardRowList.RowItem {
                            Name = i[0].As<string>(),
                            Cards = i[1].Select(c => new CardProxy(c)).ToArray(),
                        }
                    ).ToArray();
                Rows.Set(rows);
            }
        }

        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value) {
        }

        public override void Feedback(string evtName, PyObject value) {
        }

        public override void Cleanup() {
            GameUi.CommonButtons.Reset();
        }

        /// <summary>
        /// Any card clicked in the rows is sent as the chosen card and finishes the inputlet.
        /// </summary>
        private void OnCardClick(CardSprite cs) {
            using (Accio.WarpGate.WithGIL()) {
                _ilet.Raw.InvokeMethod("set_card", cs.Card.Raw);
                _ilet.Finish();
            }
        }
    }
}
