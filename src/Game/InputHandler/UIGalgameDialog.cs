/*
 * Shows a story dialog with the speaking character's portrait, name and text, optionally playing a
 * voice clip. ProcessUserInput fills the widgets from the inputlet's character and dialog fields
 * and starts the voice, and a click on the dialog finishes the inputlet and ends the transaction.
 */
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.InputHandler {
    public class UIGalgameDialog : UserInputHandler {
        public UILabel Name;
        public UISprite Avatar;
        public UILabel Dialog;
        public AudioSource Voice;
        private Inputlet _ilet;

        /// <summary>
        /// Clicks before ProcessUserInput has stored an inputlet do nothing.
        /// </summary>
        void OnClick() {
            if (_ilet != null) {
                using (Accio.WarpGate.WithGIL()) {
                    _ilet.Finish();
                    GameInput.EndTransaction(Trans);
                }
            }
        }

        public override void ProcessUserInputStart(Inputlet ilet) {
            return;
        }

        public override void ProcessUserInput(Inputlet ilet) {
            _ilet = ilet;
            using (Accio.WarpGate.WithGIL()) {
                // Portrait and name come from the speaking character's ui_meta.
                PyObject meta = _ilet.Raw._("character")._("ui_meta");
                Avatar.spriteName = meta._("port_image").As<string>();
                Name.text = meta._("char_name").As<string>();
                // Dialog markup is converted to NGUI BBCode and wrapped in [000000]…[-] so the
                // text is drawn in black.
                Dialog.text = string.Format("[000000]{0}[-]", Utils.ThbCode2NguiBbCode(_ilet.Raw._("dialog").As<string>()));
                PyObject voice = _ilet.Raw._("voice");
                // A falsy voice field means the dialog plays silently.
                if (voice.IsTrue()) {
                    // The voice name is loaded from the THB/Voice/ resource folder and played
                    // once.
                    Voice.PlayOneShot(Resources.Load("THB/Voice/" + voice.As<string>()) as AudioClip);
                }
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
