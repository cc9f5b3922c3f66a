/*
 * Provides the popup itself and its buttons. Configure fills in the text, instantiates the named
 * button-group prefab inside the button container and stores the callback. A MessageBoxButton
 * click propagates its Result string under the name OnMessageBoxConfirm. That name matches the
 * MessageBox handler, which calls the stored callback with the result and then destroys the popup.
 */
using UnityEngine;

using THBattle.Scene.Game;

namespace THBattle.Scene.Common.MessageBox
{
    using System;
    using Core;

    public class MessageBox : MonoBehaviour
    {
        public UILabel ContentLabel;
        public Transform ButtonsContainer;
        Action<string> _callback;

        public void Configure(string content, string buttons, Action<string> callback)
        {
            ContentLabel.text = content;
            // FindButtonGroup uses First, so an unknown group name throws; the null check only
            // covers a preset whose Prefab is unset.
            var g = Accio.MessageBox.FindButtonGroup(buttons);
            if (g != null) {
                var button = NGUITools.AddChild(ButtonsContainer.gameObject, g);
                var widget = button.GetComponent<UIWidget>();
                // Anchoring all four edges to the container, with zero offsets, stretches the
                // button group to fill it.
                widget.leftAnchor.Set(ButtonsContainer, 0, 0);
                widget.rightAnchor.Set(ButtonsContainer, 1, 0);
                widget.topAnchor.Set(ButtonsContainer, 1, 0);
                widget.bottomAnchor.Set(ButtonsContainer, 0, 0);
            }
            _callback = callback;
        }

        void OnMessageBoxConfirm(string result)
        {
            if (_callback != null)
                _callback(result);
            // The popup is removed after every confirm, whether or not a callback was given.
            Destroy(gameObject);
        }
    }

    public class MessageBoxButton : MonoBehaviour
    {
        public string Result;

        void OnClick()
        {
            // The stored Result is the string the popup's callback receives, for example "OK" or
            // "Cancel".
            GameUIEventSink.Propagate(this, "OnMessageBoxConfirm", Result);
        }
    }
}
