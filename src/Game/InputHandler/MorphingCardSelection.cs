/*
 * Offers a grid of cards to pick for the mamizou_morphing action parameter. When GameUI reports a
 * selection change and the selected hand cards differ from the last ones, the old grid is emptied
 * and, if exactly two cards are selected, the Python Morphing class lists what they can become,
 * giving one toggle per card, built under the GIL. Toggling writes the chosen card's class name,
 * or null, into the parameter.
 */
using System;
using System.Linq;
using UnityEngine;
using Python.Runtime;
using THBattle.Core;

using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler {
    public class MorphingCardSelection : ParamsUi {
        public UIGrid Grid;
        public GameObject CardPrefab;

        /// <summary>
        /// Null whenever the last selection did not hold two cards, so the next change always
        /// rebuilds the grid.
        /// </summary>
        CardProxy[] _lastSelection;

        void Start() {
            GameUi.OnSelectionChange += GameUi_OnSelectionChange;
        }

        void GameUi_OnSelectionChange()
        {
            var sel = GameUi.GetSelectedCards();
            if (_lastSelection != null && sel.SequenceEqual(_lastSelection)) {
                return;
            }
            // A changed selection drops the pick made in the old grid.
            if (_lastSelection != null) GameUi.SetActionParam("mamizou_morphing", null);
            foreach(var i in Grid.transform.Cast<Transform>().ToArray()) {
                NGUITools.Destroy(i.gameObject);
            }
            if (sel.Length != 2) {
                _lastSelection = null;
                return;
            }
            _lastSelection = sel;

            using (Accio.WarpGate.WithGIL()) {
                var girl = PythonEngine.ImportModule("gamepack.thb.characters.mamizou");
                var morph = girl["Morphing"];
                PyObject choice = morph.InvokeMethod("list_morph_cards",
                    new PyList(sel.Select(c => c.Raw).ToArray()));
                foreach (PyObject card in choice) {
                    GameObject new_child = NGUITools.AddChild(Grid.gameObject, CardPrefab);
                    EventDelegate.Add(new_child.GetComponent<UIToggle>().onChange,SetParam);
                    new_child.GetComponent<CardSprite>().Card = new CardProxy(card);
                }
            }
            Grid.repositionNow = true;
        }

        void SetParam()
        {
            // The first child whose toggle is on wins; with none on the parameter becomes null.
            var selected = Grid.transform.Cast<Transform>()
                .FirstOrDefault(cs => cs.GetComponent<UIToggle>().value);
            GameUi.SetActionParam("mamizou_morphing", selected == null ? null : selected.GetComponent<CardSprite>().Card.ClassName);
        }

        void OnDestroy() {
            GameUi.OnSelectionChange -= GameUi_OnSelectionChange;
        }
    }
}
