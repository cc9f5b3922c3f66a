/*
 * Base for parameter widgets, giving them the GameUI and GameInput they work with.
 */
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    public abstract class ParamsUi : MonoBehaviour {
        public GameUI GameUi { get; set; }

        public GameInput GameInput { get; set; }
    }
}
