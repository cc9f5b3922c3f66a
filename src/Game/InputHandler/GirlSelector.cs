/*
 * A clickable choice holding a Python Choice; a click sends OnGirlSelectorClick with itself up to
 * the nearest GameUIEventSink.
 */
using UnityEngine;
using Python.Runtime;
using THBattle.Core;

namespace THBattle.Scene.Game.InputHandler {
    public class GirlSelector : MonoBehaviour {
        public PyObject Choice { get; set; }

        void OnClick()
        {
            GameUIEventSink.Propagate(this, "OnGirlSelectorClick", this);
        }
    }
}
