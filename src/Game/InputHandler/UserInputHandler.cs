/*
 * Declares the contract every input handler implements: start, process and finish callbacks for an
 * input request, a feedback hook and a cleanup step. It also carries GameUi, GameInput and Trans,
 * which the subclasses use for the shared buttons, selection state and ending their transaction.
 */
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.InputHandler
{
    public abstract class UserInputHandler : MonoBehaviour
    {
        public string Position;

        public GameUI GameUi { get; set; }
        public GameInput GameInput { get; set; }
        /// <summary>
        /// Handlers pass Trans to GameInput.EndTransaction once they finish their request.
        /// </summary>
        public InputTransaction Trans { get; set; }

        public abstract void ProcessUserInputStart(Inputlet ilet);
        public abstract void ProcessUserInput(Inputlet ilet);
        public abstract void ProcessUserInputFinish(Inputlet ilet, PyObject value);
        public abstract void Feedback(string evtName, PyObject value);
        public abstract void Cleanup();
    }
}
