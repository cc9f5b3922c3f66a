/*
 * A draggable portrait for the character sorter: Set stores the character, its starting index and
 * portrait. Drag start and end go up to the nearest GameUIEventSink, and Index is what the sorter
 * reports once portraits are ordered by x.
 */
using System;
using UnityEngine;
using Python.Runtime;
using THBattle.Core;

namespace THBattle.Scene.Game.InputHandler {
    public class SorterGirlSelector : MonoBehaviour {
        public UISprite Portrait;

        public int Index { get; set; }
        public CharacterProxy Character { get; set; }

        public void Set(CharacterProxy ch, int index) {
            Index = index;
            Character = ch;
            Portrait.spriteName = this.Character.PortraitImage;
        }

        void OnDragStart()
        {
            GameUIEventSink.Propagate(this, "OnGirlSelectorDragStart", this);
        }

        void OnDragEnd()
        {
            GameUIEventSink.Propagate(this, "OnGirlSelectorDragEnd", this);
        }
    }
}
