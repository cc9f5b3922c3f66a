/*
 * Shows the character choices offered to the local player as a grid of selector buttons and lets
 * that player pick one before a timeout. Start runs a Python snippet that reads the current
 * player's entry in the transaction mapping and builds one selector per choice, sizing the grid to
 * the count. The three ProcessUserInput callbacks switch the prompt between waiting on another
 * player and asking this player, and ProcessUserInput starts the countdown. BeginSelection and
 * EndSelection set and clear the shared _ilet and _selecting fields, and either a click or the
 * timeout finishes the inputlet. Feedback greys out the selector whose choice was taken and
 * refreshes every character card.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Character;
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    [RequireComponent(typeof(UIWidget))]
    public class UIChooseGirl : UserInputHandler {
        public UIGrid Grid;
        public TimeoutCountDown CountDown;
        public GameObject SelectorPrefab;
        public GameObject SmallSelectorPrefab;
        public UILabel Prompt;
        /// <summary>
        /// The {0} placeholder is filled with the acting player's account username in
        /// ProcessUserInputStart.
        /// </summary>
        public string OtherChoosePrompt = "等待{0}选择角色";
        public string MeChoosePrompt = "请你选择一名角色";
        /// <summary>
        /// Inputlet of the local player's pending choice; set by ProcessUserInput and cleared by
        /// EndSelection or ProcessUserInputFinish.
        /// </summary>
        private Inputlet _ilet;
        /// <summary>
        /// True only between BeginSelection and EndSelection; clicks are ignored while it is false,
        /// and ProcessUserInputFinish leaves the prompt alone while it is true.
        /// </summary>
        private bool _selecting;

        private void Start() {
            // All Python objects in this method are read while the GIL scope is held.
            using (Accio.WarpGate.WithGIL()) {
                PyDict variables = new PyDict();
                variables["trans"] = Trans.Raw;
                try {
                    PythonEngine.RunString(@"from game.autoenv import Game
g = Game.getgame()
choices = [(
    i,
    i.char_cls,
    i.char_cls.ui_meta.char_name,
    i.char_cls.ui_meta.port_image,
    i.char_cls.ui_meta.description,
) for i in trans.mapping[g.me]]", PythonEngine.CompileFlags.FileInput, variables, variables);
                } catch (PythonException e) {
                    Debug.LogError(e);
                    // Clears the pending Python error so later interop calls do not see it; on
                    // failure no selectors are built.
                    Exceptions.Clear();
                    return;
                }

                // Each Python tuple becomes an object array of (choice, char_cls, char_name,
                // port_image, description); only indexes 0 and 3 are read below.
                var choices = ((object[]) variables["choices"].AsRecursive()).Cast<object[]>().ToArray();
                GameObject spr;
                int maxPerLine;
                int lines;
                var nr = choices.Length;
                spr = SelectorPrefab;
                // Picks the smallest layout that fits the count, e.g. 10 choices give 4 per line
                // and 3 lines, and 20 choices give 6 per line, 4 lines and the small prefab.
                if (nr <= 9) { // <= 3x3
                    maxPerLine = 3;
                    lines = 3;
                } else if (nr <= 12) { // <= 4x3
                    maxPerLine = 4;
                    lines = 3;
                } else if (nr <= 16) { // <= 4x4
                    maxPerLine = 4;
                    lines = 4;
                } else if (nr <= 24) { // <= 6x4
                    maxPerLine = 6;
                    lines = 4;
                    spr = SmallSelectorPrefab;
                } else { // at most 8 * 4 = 32
                    maxPerLine = 8;
                    lines = 4;
                    spr = SmallSelectorPrefab;
                }
                UIWidget selectorSprite = spr.GetComponent<UIWidget>();
                // Each cell is the prefab size plus a 5-pixel gap, and the widget spans exactly
                // maxPerLine by lines cells; a 100x140 prefab in a 3x3 layout gives 105x145 cells
                // and a 315x435 widget.
                Grid.cellWidth = selectorSprite.width + 5;
                Grid.cellHeight = selectorSprite.height + 5;
                UIWidget widget = GetComponent<UIWidget>();
                widget.width = (int)(maxPerLine*Grid.cellWidth);
                widget.height = (int)(lines*Grid.cellHeight);
                Grid.maxPerLine = maxPerLine;

                foreach (object[] i in choices) {
                    // The Python choice object is stored on the selector so a click can send it
                    // back and Feedback can match it by handle.
                    PyObject choice = (PyObject) i[0];
                    GameObject obj = NGUITools.AddChild(Grid.gameObject, spr);
                    obj.GetComponent<UISprite>().spriteName = (string) i[3];
                    obj.GetComponent<GirlSelector>().Choice = choice;
                }
                Grid.Reposition();
            }
        }

        private void BeginSelection() {
            _selecting = true;
            CountDown.gameObject.SetActive(true);
            // On timeout the inputlet is finished with no choice set, if it is still pending, and
            // the selection state is cleared either way.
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

        private void EndSelection() {
            _ilet = null;
            _selecting = false;
            CountDown.StopCountDown();
            CountDown.gameObject.SetActive(false);
        }

        /// <summary>
        /// Sends the clicked selector's choice through set_choice, then finishes; EndSelection
        /// clears _selecting so any further click returns early.
        /// </summary>
        private void OnGirlSelectorClick(GirlSelector s) {
            if (!_selecting) {
                return;
            }
            using (Accio.WarpGate.WithGIL()) {
                _ilet.Raw.InvokeMethod("set_choice", s.Choice);
                _ilet.Finish();
                EndSelection();
            }
        }

        public override void ProcessUserInputStart(Inputlet ilet) {
            using (Accio.WarpGate.WithGIL()) {
                Prompt.color = new Color(1, 1, 0.62f);
                // The acting player's username comes from the Python actor object, so the GIL is
                // held for the lookup.
                Prompt.text = string.Format(OtherChoosePrompt, ilet.Actor._("account")._("username").As<string>());
            }
        }

        public override void ProcessUserInput(Inputlet ilet) {
            _ilet = ilet;
            Prompt.text = MeChoosePrompt;
            Prompt.color = new Color(0.6f, 1, 1);
            BeginSelection();
        }

        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value) {
            // While this player is still choosing, the finish notice does not replace the player's
            // own prompt; after a click or timeout it switches to the waiting text.
            if (_selecting) {
                return;
            }
            Prompt.text = "等待其他玩家操作";
            Prompt.color = new Color(1, 1, 0.6f);
            _ilet = null;
        }

        public override void Feedback(string evtName, PyObject value) {
            if (evtName != "girl_chosen") {
                return;
            }
            using (Accio.WarpGate.WithGIL()) {
                // Element 1 of the event value is the choice that was taken; it is matched to a
                // selector by Python object handle, so only the identical object counts.
                PyObject target = value[1];
                foreach (GirlSelector i in Grid.GetComponentsInChildren<GirlSelector>()) {
                    if (i.Choice.Handle == target.Handle) {
                        i.GetComponent<UIButton>().isEnabled = false;
                        break;
                    }
                }
            }
            // Character cards are refreshed after any girl_chosen event, even when no selector
            // matched.
            foreach (CharacterCard i in GameUi.GetCharacterCards()) {
                i.RefreshCharacterInfo();
            }
        }

        public override void Cleanup() {}
    }
}
