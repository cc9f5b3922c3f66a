/*
 * Handles the prompt to answer an action with a reject card, cancelling at once when the response
 * is pointless or was waived. It resolves the actual action behind the initiator's target and, if
 * one exists, offers a don't-care button that records that action. Later prompts for the same
 * action object, or any prompt when the local player holds no reject card, are cancelled before
 * the passive-action selection starts.
 */
using Python.Runtime;
using THBattle.Core;

namespace THBattle.Scene.Game.InputHandler {
    public class UIDoRejectCardResponse : UIDoPassiveAction {
        /// <summary>
        /// Static, so the waived action survives across handler instances and silences later
        /// prompts for that same Python object.
        /// </summary>
        private static PyObject _dontCare;
        private PyObject _thisAction;

        public override void ProcessUserInput(Inputlet ilet) {
            Inputlet = ilet;
            using (Accio.WarpGate.WithGIL()) {
                PyObject targetAct = ilet.Raw._("initiator")._("target_act");
                // ForEach.get_actual_action maps the initiator's target_act to the action actually
                // being rejected; a falsy result means no don't-care button is offered.
                PyObject act = PythonEngine.ImportModule("gamepack.thb.actions")._("ForEach").InvokeMethod("get_actual_action", targetAct);
                if (act.IsTrue()) {
                    // Compared by Python object handle, so only the identical action object is
                    // skipped.
                    if (_dontCare != null && act.Handle == _dontCare.Handle) {
                        Cancel();
                        return;
                    }

                    _thisAction = act;
                    GameUi.CommonButtons.ConnectDontCare(DontCare);
                }

                // Asks RejectCard's ui_meta whether the local player has any reject card.
                bool noRejectCard = !PythonEngine.ImportModule("gamepack.thb.cards")._("RejectCard")._("ui_meta").InvokeMethod("has_reject_card", Trans.Game._("me")).IsTrue();
                if (noRejectCard) {
                    Cancel();
                    return;
                }
            }
            // The base handler receives the same inputlet and runs its normal selection flow.
            base.ProcessUserInput(ilet);
        }

        /// <summary>
        /// Remembers the current action as waived and cancels this prompt.
        /// </summary>
        private void DontCare() {
            _dontCare = _thisAction;
            Cancel();
        }
    }
}
