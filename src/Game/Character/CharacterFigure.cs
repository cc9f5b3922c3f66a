/*
 * Shows a character's full figure art with its description. The texture is loaded from Resources
 * under "THB/Figures/" and sized pixel-perfect. The description is converted to black BBCode text,
 * and widget depths are then re-normalized.
 */
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    using Core;

    public class CharacterFigure : MonoBehaviour
    {
        public UITexture Texture;
        public UILabel Description;

        public void Set(CharacterProxy ch)
        {
            Description.text = "[000000]" + Core.Utils.ThbCode2NguiBbCode(ch.Description) + "[-]";
            // If no asset exists at the path, the as-cast leaves the texture null.
            Texture.mainTexture = Resources.Load("THB/Figures/" + ch.FigureImage) as Texture;
            Texture.MakePixelPerfect();
            StartCoroutine(Core.Utils.NormalizeDepth());
        }
    }
}
