/*
 * Base for handlers that gather selected skills, cards, characters and action parameters from the
 * shared GameUI and send them to a Python input request. ProcessUserInput stores the request and
 * wires confirm and cancel with Confirm initially disabled. It starts a countdown that finishes
 * the request without a result, and subscribes the subclass's OnSelectionChange before clearing
 * the selection and firing one notification. Subclasses drive the prompt, validity, the selected
 * card, character selection and hand contents through the protected helpers. Cleanup removes the
 * subscription, resets the buttons, rebuilds the hand area and clears the selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler
{
    [RequireComponent(typeof(UIWidget))]
    public abstract class UISelectTarget : UserInputHandler
    {
        public GameObject Content;
        public TimeoutCountDown CountDown;
        public UILabel Prompt;
        protected Inputlet Inputlet;

        void Start()
        {
            var widget = GetComponent<UIWidget>();
            var panel = transform.parent;
            // These four anchor calls stretch the widget to fill its parent on every side, with
            // zero offset.
            widget.leftAnchor.Set(panel, 0, 0);
            widget.rightAnchor.Set(panel, 1, 0);
            widget.bottomAnchor.Set(panel, 0, 0);
            widget.topAnchor.Set(panel, 1, 0);
            widget.ResetAndUpdateAnchors();
            StartCoroutine(Utils.NormalizeDepth());
        }

        /// <summary>
        /// Each value is converted with PyObject.From under its string key. Confirm calls this
        /// inside its GIL block.
        /// </summary>
        protected PyDict ToPyDict(Dictionary<string, object> dict)
        {
            var ret = new PyDict();
            foreach (var kv in dict)
            {
                ret[kv.Key] = PyObject.From(kv.Value);
            }
            return ret;
        }

        protected void Cancel()
        {
            using (Accio.WarpGate.WithGIL())
            {
                Inputlet.Finish();
                GameInput.EndTransaction(Trans);
            }
        }

        protected void Confirm()
        {
            using (Accio.WarpGate.WithGIL())
            {
                // The arguments go in this order: skills, cards, characters, then the action
                // parameters dict.
                Inputlet.Raw.InvokeMethod("set_result",
                                          new PyList((from i in GameUi.GetSelectedSkills() select i.Raw).ToArray()),
                                          new PyList((from i in GameUi.GetSelectedCards() select i.Raw).ToArray()),
                                          new PyList((from i in GameUi.GetSelectedCharacters() select i.Raw).ToArray()),
                                          ToPyDict(GameUi.GetActionParams()));
                Inputlet.Finish();
                GameInput.EndTransaction(Trans);
            }
        }

        protected void BeginSelectCharacters(PyObject disables)
        {
            // AsRecursive must yield an object array of PyObject, otherwise the cast throws. This
            // helper does not take the GIL itself.
            GameUi.BeginSelectCharacters((from object p in ((object[])disables.AsRecursive()) select new CharacterProxy((PyObject)p)).ToArray());
        }

        protected void EndSelectCharacters()
        {
            GameUi.EndSelectCharacters();
        }

        protected void SetSelectedCharacters(PyObject characters)
        {
            GameUi.SetSelectedCharacters((from object p in ((object[])characters.AsRecursive()) select new CharacterProxy((PyObject)p)).ToArray());
        }

        protected void SetPrompt(string prompt)
        {
            Prompt.text = prompt;
        }

        protected void SetValid(bool valid)
        {
            GameUi.CommonButtons.Confirm.isEnabled = valid;
        }

        protected void SelectCard(PyObject card)
        {
            GameUi.ClearSelection();
            // A falsy card, such as Python None, leaves the selection cleared but still notifies,
            // so listeners see the empty state.
            if (!card.IsTrue())
            {
                GameUi.NotifySelectionChange();
                return;
            }
            GameUi.HandCardArea.SetSelected(new CardProxy(card), true);
            GameUi.NotifySelectionChange();
        }

        public override void ProcessUserInputStart(Inputlet ilet)
        {
        }

        public override void ProcessUserInput(Inputlet ilet)
        {
            Inputlet = ilet;
            GameUi.CommonButtons.Connect(Confirm, Cancel);
            // Connect enables Confirm, so it is switched back off here until the subclass calls
            // SetValid.
            GameUi.CommonButtons.Confirm.isEnabled = false;
            Content.SetActive(true);
            // Unlike Confirm, expiry finishes the request without calling set_result.
            CountDown.StartCountDown(ilet.Timeout, () =>
                {
                    using (Accio.WarpGate.WithGIL())
                    {
                        ilet.Finish();
                        GameInput.EndTransaction(Trans);
                    }
                });
            // The handler subscribes before the clear and notify below, so OnSelectionChange runs
            // once for the initial empty selection.
            GameUi.OnSelectionChange += OnSelectionChange;
            GameUi.ClearSelection();
            GameUi.NotifySelectionChange();
        }

        /// <summary>
        /// This runs on every selection change while the handler is subscribed. It is where
        /// subclasses recompute the prompt and call SetValid.
        /// </summary>
        protected abstract void OnSelectionChange();

        /// <summary>
        /// Reads each actor list named in categories and passes an empty array for the rest. For
        /// example, Cleanup passes cards and showncards, so equips are left out of the rebuilt
        /// area. It does nothing before any request has arrived, because Inputlet is still null
        /// then.
        /// </summary>
        protected void RebuildHandCardArea(string[] categories)
        {
            var empty = new CardProxy[0];
            if (Inputlet == null)
            {
                return;
            }
            Func<string, CardProxy[]> packer = lst =>
            {
                if (categories.Contains(lst))
                {
                    return (from object i in (object[])Inputlet.Actor._(lst).AsRecursive() select new CardProxy((PyObject)i)).ToArray();
                }
                return empty;
            };
            var cards = packer("cards");
            var shownCards = packer("showncards");
            var equips = packer("equips");

            GameUi.HandCardArea.Rebuild(cards, shownCards, equips);
        }

        public override void ProcessUserInputFinish(Inputlet ilet, PyObject value)
        {
        }

        public override void Feedback(string evtName, PyObject value)
        {
        }

        public override void Cleanup()
        {
            GameUi.CommonButtons.Reset();
            GameUi.OnSelectionChange -= OnSelectionChange;
            // After selection ends, the hand area goes back to showing only the actor's cards and
            // shown cards.
            RebuildHandCardArea(new[] { "cards", "showncards" });
            GameUi.EndSelectCharacters();
            GameUi.ClearSelection();
        }
    }
}
