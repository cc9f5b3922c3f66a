/*
 * Opens a character tooltip on hover and removes it when hover ends or this object is destroyed.
 * The character comes from the first source that has one: a CharacterCard, a SorterGirlSelector,
 * or a GirlSelector choice read from Python under the GIL. A character with figure art gets the
 * figure prefab, and one without gets the portrait tooltip, parented under the "Tooltip" input
 * position.
 */
using System.Linq;

using UnityEngine;

using THBattle.Scene.Game.InputHandler;
using THBattle.Core;

namespace THBattle.Scene.Game.Character
{
    using InputHandler;
    using Core;

    public class CharacterTooltipIgniter : MonoBehaviour
    {
        public CharacterCard CharacterCard;
        public SorterGirlSelector SorterGirlSelector;
        public GirlSelector GirlSelector;
        public GameObject CharacterTooltipPrefab;
        public GameObject CharacterFigurePrefab;
        GameObject _tooltip;

        void OnTooltip(bool show)
        {
            if (show) {
                var ch = GetCharacter();
                // When no source yields a character, no tooltip is created.
                if (ch == null) return;
                var figure = ch.FigureImage;
                var root = FindObjectOfType<GameInput>().InputHandlerPositions
                            .First(i => i.Name == "Tooltip").GameObject;
                // A null FigureImage selects the smaller portrait tooltip; any value selects the
                // full figure.
                if (figure == null) {
                    _tooltip = NGUITools.AddChild(root, CharacterTooltipPrefab);
                    _tooltip.GetComponent<CharacterTooltip>().Set(ch);
                } else {
                    _tooltip = NGUITools.AddChild(root, CharacterFigurePrefab);
                    _tooltip.GetComponent<CharacterFigure>().Set(ch);
                }
            } else {
                if (_tooltip != null)
                    NGUITools.Destroy(_tooltip);
            }
        }

        CharacterProxy GetCharacter()
        {
            // The sources are tried in order, and only the first non-null character is used.
            if (CharacterCard != null && CharacterCard.Character != null)
                return CharacterCard.Character;

            if (SorterGirlSelector != null && SorterGirlSelector.Character != null)
                return SorterGirlSelector.Character;

            if (GirlSelector != null && GirlSelector.Choice != null)
            {
                using (Accio.WarpGate.WithGIL())
                {
                    // The choice's "char_cls" is wrapped as a CharacterProxy while the GIL is
                    // held.
                    return new CharacterProxy(GirlSelector.Choice._("char_cls"));
                }
            }

            return null;
        }

        void OnDestroy()
        {
            if (_tooltip != null)
                NGUITools.Destroy(_tooltip);
        }
    }
}
