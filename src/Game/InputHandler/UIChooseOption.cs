/*
 * Presents a prompt and a row of buttons for a yes/no-style option choice and returns the picked
 * value to the inputlet. Start stretches the widget over its parent. ProcessUserInput starts the
 * countdown and runs a Python snippet that reads the button labels and prompt from the initiator's
 * ui_meta, falling back to two default buttons when those attributes are missing. Each created
 * button holds a Python callable; clicking it calls set_option with the callable's result,
 * finishes the inputlet and ends the transaction. UniformFillHorizontal then anchors the buttons
 * as equal-width slices of their parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    public class UIChooseOption : UserInputHandler {
        public GameObject Content;
        public TimeoutCountDown CountDown;
        public UILabel Prompt;
        public GameObject ButtonArea;
        public GameObject ButtonPrefab;

        /// <summary>
        /// Anchors all four edges to the parent at relative 0 and 1 with no offset, so the widget
        /// always fills the parent.
        /// </summary>
        void Start() {
            var w = GetComponent<UIWidget>();
            var p = transform.parent;
            w.leftAnchor.Set(p, 0, 0);
            w.rightAnchor.Set(p, 1, 0);
            w.bottomAnchor.Set(p, 0, 0);
            w.topAnchor.Set(p, 1, 0);
            StartCoroutine(Utils.NormalizeDepth());
        }

        public override void ProcessUserInputStart(Inputlet ilet) {
        }

        public override void ProcessUserInput(Inputlet ilet) {
            Content.SetActive(true);
            // On timeout the inputlet is finished without an option and the transaction is ended.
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
                    // Buttons are reversed and each value wrapped as a zero-argument lambda; the
                    // v=v default binds each value when the lambda is made, not the last loop
                    // value. A callable prompt is called with the initiator. Any AttributeError
                    // yields a confirm button returning True, an end button returning False and a
                    // prompt naming the initiator's class.
                    PythonEngine.RunString(@"# -*- coding: utf-8 -*-
try:
    ui_meta = ilet.initiator.ui_meta
    buttons = ui_meta.choose_option_buttons
    prompt = ui_meta.choose_option_prompt
    if callable(prompt):
        prompt = prompt(ilet.initiator)
    buttons = [(k, (lambda v=v: v)) for k, v in reversed(buttons)]

except AttributeError:
    buttons = ((u'确定', lambda: True), (u'结束', lambda: False))
    prompt = u'UIChooseOption: %s missing ui_meta' % (
        ilet.initiator.__class__.__name__
    )
", PythonEngine.CompileFlags.FileInput, scope, scope);
                } catch (PythonException e) {
                    Debug.LogError(e);
                    // On a Python error no buttons are created, but the countdown already started
                    // still runs.
                    return;
                }
                Prompt.text = scope["prompt"].As<string>();
                object[] buttons = (object[]) scope["buttons"].AsRecursive();
                List<UIRect> ls = new List<UIRect>();
                foreach (object[] i in buttons) {
                    GameObject go = NGUITools.AddChild(ButtonArea, ButtonPrefab);
                    // The stored lambda is invoked at click time to get the option value passed to
                    // set_option.
                    go.GetComponent<ChooseOptionButton>().Set((string) i[0], i[1], value => {
                        using (Accio.WarpGate.WithGIL()) {
                            PyObject o = ((PyObject) value).Invoke();
                            ilet.Raw.InvokeMethod("set_option", o);
                            ilet.Finish();
                            GameInput.EndTransaction(Trans);
                        }
                    });
                    ls.Add(go.GetComponent<UIRect>());
                }
                UniformFillHorizontal(ls);
                StartCoroutine(Utils.NormalizeDepth());
            }
        }

        /// <summary>
        /// Splits the parent horizontally into equal slices of width max(1/n, 1/overflow), or 1/n
        /// when overflow is 0; for 3 buttons they span 0–1/3, 1/3–2/3 and 2/3–1. With overflow 2
        /// and 3 buttons the width is 0.5, so slices run past the right edge. Each right anchor
        /// carries a 1-pixel absolute offset.
        /// </summary>
        static void UniformFillHorizontal(List<UIRect> widgets, int overflow = 0) {
            int n = widgets.Count;
            float width = Math.Max(1.0f / n, 1.0f / (overflow == 0? n: overflow));
            for (int i = 0; i < n; ++i) {
                var widget = widgets[i];
                var p = widget.transform.parent;
                widget.leftAnchor.Set(p, width*i, 0);
                widget.rightAnchor.Set(p, width*(i+1), 1);
                widget.bottomAnchor.Set(p, 0, 0);
                widget.topAnchor.Set(p, 1, 0);
            }
        }

        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value) {
        }

        public override void Feedback(string evtName, PyObject value) {
        }

        public override void Cleanup() {
        }
    }
}
