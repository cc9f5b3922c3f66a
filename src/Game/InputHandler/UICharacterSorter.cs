/*
 * Input handler letting the local player reorder their characters by dragging portraits.
 * ProcessUserInput keeps the inputlet, starts the countdown, ties both common buttons to Confirm,
 * then runs a Python snippet listing the character classes mapped to the local player and lays out
 * one SorterGirlSelector per class. Confirm orders the selectors by x, sends their starting
 * indexes as the result, finishes the inputlet and ends the transaction; Cleanup resets the common
 * buttons.
 */
using System.Linq;
using UnityEngine;
using Python.Runtime;

namespace THBattle.Scene.Game.InputHandler
{
    public class UICharacterSorter : UserInputHandler
    {
        public GameObject Sorter;
        public TimeoutCountDown CountDown;
        public GameObject Dark;

        public GameObject SelectorPrefab;

        Core.Inputlet _ilet;

        public void Confirm() {
            SorterGirlSelector[] sgs = Sorter.GetComponentsInChildren<SorterGirlSelector>();
            // Sorting by localPosition.x reads the dragged order: portraits at x 0, 100, 200
            // holding indexes 2, 0, 1 give the result [2, 0, 1].
            System.Array.Sort(sgs, (a, b) => a.transform.localPosition.x.CompareTo(b.transform.localPosition.x));
            var order = sgs.Select(i => i.Index).ToArray();

            using (Accio.WarpGate.WithGIL()) {
                _ilet.Raw.InvokeMethod("set_result", PyObject.From(order));
                _ilet.Finish();
            }
            GameInput.EndTransaction(Trans);
        }

        /// <summary>
        /// A dragged portrait moves to z -5 and returns to -1 on release, with widget depths
        /// renormalized each time.
        /// </summary>
        void OnGirlSelectorDragStart(SorterGirlSelector s) {
            var v = s.transform.localPosition;
            s.transform.localPosition = new Vector3(v.x, v.y, -5);
            NGUITools.NormalizeWidgetDepths();
        }

        void OnGirlSelectorDragEnd(SorterGirlSelector s) {
            var v = s.transform.localPosition;
            s.transform.localPosition = new Vector3(v.x, v.y, -1);
            NGUITools.NormalizeWidgetDepths();

        }

        public override void ProcessUserInputStart(Core.Inputlet ilet)
        {
            return;
        }

        public override void ProcessUserInput(Core.Inputlet ilet)
        {
            _ilet = ilet;
            CountDown.StartCountDown(ilet.Timeout, Confirm);
            using (Accio.WarpGate.WithGIL()) {
                GameUi.CommonButtons.Connect(() => {
                    Confirm();
                }, () => {
                    Confirm();
                });

                // prepare init order
                var initvar = new PyDict();
                initvar["ilet"] = ilet.Raw;

                // The inputlet's limit sets the Dark widget's left offset in cells: limit 2 with
                // cells 120 wide gives 240.
                int me_position = ilet.Raw["limit"].As<int>();

                try {
                    PythonEngine.RunString(@"from game.autoenv import Game

g = Game.getgame()
classes = [
    c.char_cls
    for c in ilet.mapping[g.me]
]
", compileFlags: PythonEngine.CompileFlags.FileInput, globals: initvar, locals: initvar);
                } catch (PythonException e) {
                    // On a Python error it is logged and cleared and no selectors are built,
                    // though the countdown and buttons are already set up.
                    Debug.LogError(e);
                    Exceptions.Clear();
                    return;
                }

                var classes = initvar["classes"].ToArray();

                {
                    var widget = GetComponent<UIWidget>();
                    var grid = Sorter.GetComponent<UIGrid>();

                    // One cell high and as wide as all classes' cells: three classes with cells
                    // 120 wide give 360.
                    widget.width = classes.Length * (int)grid.cellWidth;
                    widget.height = (int)grid.cellHeight;

                    Dark.GetComponent<UIWidget>().leftAnchor.Set(0, me_position * grid.cellWidth);

                }
                for (int i = 0; i < classes.Length; ++i) {
                    GameObject girl_sel = NGUITools.AddChild(Sorter, SelectorPrefab);
                    girl_sel.GetComponent<SorterGirlSelector>().Set(new Core.CharacterProxy(classes[i]), i);
                    girl_sel.transform.localPosition = new Vector3(0, 0, -10);
                }
                var grid_com = Sorter.GetComponent<UIGrid>();
                grid_com.repositionNow = true;
                StartCoroutine(Core.Utils.NormalizeDepth());
            }
        }

        public override void ProcessUserInputFinish(Core.Inputlet ilet, PyObject value)
        {
        }

        public override void Feedback(string evtName, PyObject value)
        {
        }

        public override void Cleanup()
        {
            GameUi.CommonButtons.Reset();
        }
    }
}
