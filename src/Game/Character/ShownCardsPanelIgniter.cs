/*
 * On click, creates a ShownCardsPanel under the nearest enclosing UIPanel and fills it with the
 * character from the linked card. Nothing happens while that card has no character.
 */
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    public class ShownCardsPanelIgniter : MonoBehaviour
    {
        public CharacterCard CharacterCard;
        public GameObject ShownCardsPanelPrefab;
        void OnClick()
        {
            var ch = CharacterCard.Character;
            if (ch == null)
                return;
            var root = GetComponentInParent<UIPanel>().gameObject;
            var o = NGUITools.AddChild(root, ShownCardsPanelPrefab);
            // Places the new panel at the parent's origin, moved to z = -100.
            o.transform.localPosition = new Vector3(0, 0, -100);
            o.GetComponent<ShownCardsPanel>().Set(CharacterCard.Character);
            StartCoroutine(Utils.NormalizeDepth());
        }
    }
}
