/*
 * Re-evaluates a passive (response) action whenever the selection changes, asking the inputlet's
 * ui_meta.passive_action_disp whether the chosen skills, cards, players and parameters are valid.
 * On the first evaluation it asks passive_action_recommend for a card and, if one is returned,
 * selects it instead of evaluating that pass. The result's valid flag, prompt and player-selection
 * state are applied to the shared UI.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;

namespace THBattle.Scene.Game.InputHandler {
    public class UIDoPassiveAction : UISelectTarget {
        /// <summary>
        /// Set on the first evaluation and never reset here, so the recommendation is requested at
        /// most once per handler instance.
        /// </summary>
        private bool _autoChosen;
        protected override void OnSelectionChange() {
            if (Inputlet == null)
                return;
            using (Accio.WarpGate.WithGIL()) {
                GameUi.CommonButtons.Confirm.isEnabled = false;
                PyObject ui_meta = Inputlet.Raw._("ui_meta");
                if (!_autoChosen) {
                    _autoChosen = true;
                    // A truthy draft is selected and the method returns, skipping validation of
                    // the current selection for this pass.
                    PyObject draft = ui_meta.InvokeMethod("passive_action_recommend", Inputlet.Raw);
                    if (draft.IsTrue()) {
                        SelectCard(draft);
                        return;
                    }
                }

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

                // With a skill selected, hand, shown and equipped cards are offered; otherwise the
                // hand area shows only the categories the inputlet lists.
                RebuildHandCardArea(skills.Length() > 0? new[]{"cards", "showncards", "equips"}: ((object[]) Inputlet.Raw._("categories").AsRecursive()).Cast<string>().ToArray());
                var r = ui_meta.InvokeMethod("passive_action_disp", Inputlet.Raw, skills, cards, pyParams, players);
                if (r._("valid").IsTrue()) {
                    SetValid(true);
                }
                SetPrompt(r._("prompt").As<string>());
                // When pl_selecting is true, players are selectable except pl_disabled, and
                // pl_selected becomes the selection.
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
