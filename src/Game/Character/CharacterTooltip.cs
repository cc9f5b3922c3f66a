/*
 * Fills the portrait-style character tooltip with the portrait sprite and the description as black
 * BBCode text, then re-normalizes widget depths.
 */
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    using Core;

    public class CharacterTooltip : MonoBehaviour
    {
        public UISprite Portrait;
        public UILabel Description;

        public void Set(CharacterProxy ch)
        {
            Portrait.spriteName = ch.PortraitImage;
            Description.text = "[000000]" + Core.Utils.ThbCode2NguiBbCode(ch.Description) + "[-]";
            StartCoroutine(Core.Utils.NormalizeDepth());
        }
    }
}
