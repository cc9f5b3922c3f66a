/*
 * Forwards a click as OnCharacterCardClick, carrying the linked CharacterCard, through the game UI
 * event sink.
 */
using UnityEngine;

using THBattle.Scene.Game.InputHandler;
using THBattle.Core;

namespace THBattle.Scene.Game.Character
{
    using Core;

    public class CharacterCardSelector : MonoBehaviour
    {
        public CharacterCard CharacterCard;

        void OnClick()
        {
            GameUIEventSink.Propagate(this, "OnCharacterCardClick", CharacterCard);
        }
    }
}
