/*
 * A labelled option button: Set shows the text, keeps the value in Value and registers an onClick
 * handler passing that same value to callback.
 */
using UnityEngine;
using Python.Runtime;
using System;

namespace THBattle.Scene.Game.InputHandler
{
    public class ChooseOptionButton : MonoBehaviour
    {
        public UILabel Label;
        public UIButton Button;
        public object Value;

        public void Set(string text, object value, Action<object> callback)
        {
            Label.text = text;
            Value = value;
            EventDelegate.Add(Button.onClick, () => {
                callback(value);
            });
        }
    }
}
