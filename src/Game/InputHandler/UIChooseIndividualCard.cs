/*
 * Lets the local player pick one card from the inputlet's card list, or cancel, before a timeout.
 * ProcessUserInput stores the inputlet, connects Cancel to the shared buttons, starts the
 * countdown and fills the card area from the inputlet's cards. A card click sends that card
 * through set_card and finishes the inputlet, while Cancel finishes it with nothing set. Cleanup
 * resets the shared buttons.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler {
    public class UIChooseIndividualCard : UserInputHandler {
        public CardArea CardArea;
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
            // On timeout the inputlet is finished and the whole transaction is ended.
            CountDown.StartCountDown(ilet.Timeout, () => {
                using (Accio.WarpGate.WithGIL()) {
                    ilet.Finish();
                    GameInput.EndTransaction(Trans);
                }
            });

            using (Accio.WarpGate.WithGIL()) {
                // Each Python card object in ilet.cards is wrapped in a CardProxy for the card
                // area.
                CardProxy[] cardList = ((object[]) ilet.Raw._("cards").AsRecursive()).Select(i => new CardProxy((PyObject) i)).ToArray();
                CardArea.UpdateSprites(cardList);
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
        /// Relies on _ilet having been set by ProcessUserInput before any card is clicked.
        /// </summary>
        private void OnCardClick(CardSprite cs) {
            using (Accio.WarpGate.WithGIL()) {
                _ilet.Raw.InvokeMethod("set_card", cs.Card.Raw);
                _ilet.Finish();
            }
        }
    }
}
