/*
 * Manages one input handler UI per Python input transaction that involves the local player. On
 * transaction begin it picks the prefab from Meta whose name matches the transaction, adds it
 * under the positioner named by that prefab's UserInputHandler.Position, wires it to GameUi, this
 * object and the transaction, and records it in _inputMapping. Later user_input events reach that
 * instance through the transaction's Python handle, and EndTransaction calls Cleanup, destroys it
 * and drops the entry. Events for transactions with no instance are dropped, except user_input,
 * whose inputlet is finished at once.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.OperationZone;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler
{
    public class GameInput : MonoBehaviour {
        public UiMeta Meta;

        [System.Serializable]
        public class GameObjectItem {
            public string Name;
            public GameObject GameObject;
        }

        public GameObjectItem[] InputHandlerPositions;

        public GameUI GameUi;

        /// <summary>
        /// Keyed by the raw Python object pointer, so each event's new wrapper around the same
        /// transaction finds the same entry.
        /// </summary>
        Dictionary<System.IntPtr, GameObject> _inputMapping;

        void Start() {
            _inputMapping = new Dictionary<System.IntPtr, GameObject>();
        }

        /// <summary>
        /// Does nothing when the transaction has no handler; otherwise Cleanup runs before the
        /// object is destroyed. Handlers such as UICharacterSorter call this themselves when done.
        /// </summary>
        public void EndTransaction(InputTransaction trans) {
            GameObject inputInst;
            if(_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                inputInst.GetComponent<UserInputHandler>().Cleanup();
                NGUITools.Destroy(inputInst);
                _inputMapping.Remove(trans.Raw.Handle);
            }
        }

        void OnGameEvent(GameEvent ev)
        {
            switch (ev.EventName) {
            case "user_input_transaction_begin": {
                    var trans = new InputTransaction(ev.Arg, ev.Game);
                    var me = ev.Game["me"];

                    // Players are compared by Python handle; a transaction that does not list the
                    // local player in Involved gets no UI.
                    if (trans.Involved.FirstOrDefault(p => p.Handle == me.Handle) == null) {
                        return;
                    }

                    GameObject inputInst;
                    // A handler still open for the same transaction is torn down first, so the
                    // mapping never holds two for one handle.
                    if (_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                        Debug.LogError("WTF?! InputTransaction reentrancy!");
                        inputInst.GetComponent<UserInputHandler>().Cleanup();
                        NGUITools.Destroy(inputInst);
                        _inputMapping.Remove(trans.Raw.Handle);
                    }

                    UiMeta.PrefabItem prefabModel = Meta.InputHandlerUIs.FirstOrDefault(i => i.Name == trans.Name);
                    if (prefabModel == null) {
                        Debug.LogError(string.Format("No appropriate input handler for {0}!", trans.Raw.Repr()));
                        // Nothing is mapped for this handle at this point, so this call removes
                        // nothing.
                        EndTransaction(trans);
                        break;
                    }

                    var pos = prefabModel.Prefab.GetComponent<UserInputHandler>().Position;
                    // First throws if no InputHandlerPositions entry carries the prefab's Position
                    // name.
                    inputInst = NGUITools.AddChild(InputHandlerPositions.First(i => i.Name == pos).GameObject, prefabModel.Prefab);

                    var h = inputInst.GetComponent<UserInputHandler>();
                    h.GameUi = this.GameUi;
                    h.GameInput = this;
                    h.Trans = trans;

                    _inputMapping[trans.Raw.Handle] = inputInst;
                    break;
                }
            case "user_input_transaction_end": {
                    var trans = new InputTransaction(ev.Arg, ev.Game);
                    EndTransaction(trans);
                    break;
                }
            case "user_input": {
                    // Arg[0] is the transaction and Arg[1] with Arg[2] build the inputlet; without
                    // a handler it is finished at once with no result set here.
                    var trans = new InputTransaction(ev.Arg[0], ev.Game);
                    var ilet = new Inputlet(ev.Arg[1], ev.Arg[2]);
                    GameObject inputInst;
                    if (!_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                        ilet.Finish();
                        break;
                    }
                    inputInst.GetComponent<UserInputHandler>().ProcessUserInput(ilet);
                    StartCoroutine(Utils.NormalizeDepth());
                    break;
                }
            case "user_input_start": {
                    var trans = new InputTransaction(ev.Arg[0], ev.Game);
                    var ilet = new Inputlet(ev.Arg[1]);
                    // Input state is refreshed whenever the local player is the actor, even if no
                    // handler exists for the transaction.
                    if (ilet.Actor.Handle == ev.Game["me"].Handle) {
                        GameUi.RefreshInputState(ev.Game);
                    }
                    GameObject inputInst;
                    if (!_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                        break;
                    }
                    inputInst.GetComponent<UserInputHandler>().ProcessUserInputStart(ilet);
                    StartCoroutine(Utils.NormalizeDepth());
                    break;
                }
            case "user_input_finish": {
                    var trans = new InputTransaction(ev.Arg[0], ev.Game);
                    var ilet = new Inputlet(ev.Arg[1]);
                    if (ilet.Actor.Handle == ev.Game["me"].Handle) {
                        GameUi.RefreshInputState(ev.Game);
                    }
                    GameObject inputInst;
                    if (!_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                        break;
                    }
                    // Arg[2] is passed on as the finishing value.
                    inputInst.GetComponent<UserInputHandler>().ProcessUserInputFinish(ilet, ev.Arg[2]);
                    break;
                }
            case "user_input_transaction_feedback": {
                    var trans = new InputTransaction(ev.Arg[0], ev.Game);
                    GameObject inputInst;
                    if (!_inputMapping.TryGetValue(trans.Raw.Handle, out inputInst)) {
                        break;
                    }
                    // Arg[1] is read as the feedback event name and Arg[2] passed as its value.
                    inputInst.GetComponent<UserInputHandler>().Feedback(ev.Arg[1].As<string>(), ev.Arg[2]);
                    break;
                }
            }
        }
    }
}
