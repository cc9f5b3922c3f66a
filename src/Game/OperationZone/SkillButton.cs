/*
 * A toggle button for one skill card. Setting Skill also sets the label text from the card's name.
 * The Disabled setter changes the background sprite, the toggle's enabled state and, for false,
 * the checked state. When the toggle is checked and the skill names a params UI, OnToggleClick
 * instantiates the matching prefab under the ParamsUIPanel position and hands it GameUi and
 * GameInput. Unchecking destroys that UI, and OnDestroy does the same. Every click is then
 * propagated as OnSkillButtonClick.
 */
using System.Linq;
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.InputHandler;

namespace THBattle.Scene.Game.OperationZone
{
    public class SkillButton : MonoBehaviour
    {
        public UILabel Label;
        public UIToggle Toggle;
        public UISprite Background;
        public string EnabledSpriteName;
        public string DisabledSpriteName;
        public GameUI GameUi { get; set; }
        public GameInput GameInput { get; set; }

        public bool Selected
        {
            get { return Toggle.value; }
            set { Toggle.value = value; }
        }

        private bool _disabled;
        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                // A false value also unchecks the toggle, and Toggle.enabled then mirrors the
                // value.
                if (!value)
                {
                    Toggle.value = false;
                    Background.spriteName = DisabledSpriteName;
                }
                else
                {
                    Background.spriteName = EnabledSpriteName;
                }
                Toggle.enabled = value;
            }
        }

        private CardProxy _skill;
        private GameObject _paramUi;
        public CardProxy Skill
        {
            get { return _skill; }
            set
            {
                _skill = value;
                Label.text = _skill.Name;
            }
        }

        public void OnToggleClick()
        {
            using (Accio.WarpGate.WithGIL())
            {
                if (Selected)
                {
                    var ui = _skill.ParamsUi;
                    if (ui != null)
                    {
                        // First throws if no registered params UI matches the name or no handler
                        // position is named ParamsUIPanel.
                        var prefab = GameInput.Meta.ParamsUIs.First(i => i.Name == ui).Prefab;
                        var container = GameInput.InputHandlerPositions.First(i => i.Name == "ParamsUIPanel").GameObject;
                        _paramUi = NGUITools.AddChild(container, prefab);
                        var handler = _paramUi.GetComponent<ParamsUi>();
                        handler.GameUi = GameUi;
                        handler.GameInput = GameInput;
                    }
                }
                else
                {
                    if (_paramUi != null)
                    {
                        // The field is not reset after this. Unity's overloaded equality makes a
                        // destroyed object compare equal to null afterwards.
                        NGUITools.Destroy(_paramUi);
                    }
                }
            }

            // This runs after the params UI has been created or destroyed, outside the GIL block.
            GameUIEventSink.Propagate(this, "OnSkillButtonClick", this);
        }

        public void OnDestroy()
        {
            if (_paramUi != null)
            {
                NGUITools.Destroy(_paramUi);
            }
        }
    }
}
