/*
 * Creates message boxes from a prefab and looks up button-group prefabs by name. The short Show
 * overload parents the box under the scene's UIRoot. The full overload instantiates the prefab,
 * configures it and re-normalizes widget depths. MessageBox calls back into FindButtonGroup while
 * it is being configured.
 */
using System.Linq;

using UnityEngine;

namespace THBattle.Scene.Common.MessageBox
{
    using Core;
    using System;

    public class MessageBoxController : MonoBehaviour
    {
        [Serializable]
        public class ButtonPreset
        {
            public string Name;
            public GameObject Prefab;
        }

        public GameObject MessageBoxPrefab;
        public ButtonPreset[] ButtonPresets;

        public void Show(string content, string buttons="OK", Action<string> callback=null)
        {
            // FindObjectOfType returns whichever UIRoot it finds first, so a scene with several
            // roots gets the box under only one of them.
            var root = FindObjectOfType<UIRoot>().gameObject;
            Show(content, buttons, callback, root);
        }

        public void Show(string content, string buttons, Action<string> callback, GameObject parent)
        {
            var go = NGUITools.AddChild(parent, MessageBoxPrefab);
            var msgbox = go.GetComponent<MessageBox>();
            msgbox.Configure(content, buttons, callback);
            // Depths are renumbered after the new box is added so that its widgets are ordered
            // with the rest of the UI.
            StartCoroutine(Core.Utils.NormalizeDepth());
        }

        public GameObject FindButtonGroup(string groupName)
        {
            // First throws InvalidOperationException when no preset has this name. If several
            // share a name, the earliest in the array wins.
            var p = ButtonPresets.First(x => x.Name == groupName);
            return p.Prefab;
        }
    }
}
