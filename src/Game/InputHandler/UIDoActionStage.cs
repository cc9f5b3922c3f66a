/*
 * Re-evaluates the action-stage selection whenever the selected skills, cards, players or action
 * parameters change. It sends all of them to the inputlet's ui_meta.active_action_disp and applies
 * the returned valid flag, prompt and player-selection state to the shared UI.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;

namespace THBattle.Scene.Game.InputHandler {
    public class UIDoActionStage : UISelectTarget {
        protected override void OnSelectionChange() {
            // Selection changes can arrive when no inputlet is active; they are ignored then.
            if (Inputlet == null) {
                return;
            }
            using (Accio.WarpGate.WithGIL()) {
                // Confirm starts disabled on every pass and is re-enabled only through SetValid
                // when the result reports valid.
                GameUi.CommonButtons.Confirm.isEnabled = false;
                PyObject ui_meta = Inputlet.Raw._("ui_meta");

                PyList skills = new PyList(
                    (from i in GameUi.GetSelectedSkills() select i.Raw).ToArray()
                );

                PyList cards = new PyList(
                    (from i in GameUi.GetSelectedCards() select i.Raw).ToArray()
                );

                PyList players = new PyList(
                    (from i in GameUi.GetSelectedCharacters() select i.Raw).ToArray()
                );

                PyDict pyParams = ToPyDict(GameUi.GetActionParams());

                // With any skill selected, equipped cards also appear in the hand area as
                // selectable; otherwise only hand and shown cards do.
                RebuildHandCardArea(skills.Length() > 0? new[]{"cards", "showncards", "equips"}: new[]{"cards", "showncards"});
                // The Python side returns an object with valid, prompt, pl_selecting, pl_disabled
                // and pl_selected attributes, read below.
                PyObject r = ui_meta.InvokeMethod("active_action_disp", Inputlet.Raw, skills, cards, pyParams, players);
                if (r._("valid").IsTrue()) {
                    SetValid(true);
                }
                SetPrompt(r._("prompt").As<string>());
                // When pl_selecting is true, players are selectable except those in pl_disabled,
                // and pl_selected becomes the current selection.
                if (r._("pl_selecting").IsTrue()) {
                    BeginSelectCharacters(r._("pl_disabled"));
                    SetSelectedCharacters(r._("pl_selected"));
                } else {
                    EndSelectCharacters();
                }
            }
        }
    }
}
