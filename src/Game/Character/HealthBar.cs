/*
 * Draws a character's life either as a row of taichi sprites or, for large maximums, as a
 * "life/max" label. When MaxLife is above overflow, the grid is hidden and the label shows.
 * Otherwise the first MaxLife child sprites are shown, filled red up to Life, and the grid is told
 * to relayout.
 */
using static Accio;
using System;
using System.Linq;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    public class HealthBar : MonoBehaviour
    {
        public UIGrid Discrete;
        public GameObject Numbered;
        public UILabel HpLabel;
        /// <summary>
        /// Inclusive limit for the sprite view: with 5, MaxLife 5 uses sprites and MaxLife 6
        /// switches to the number label.
        /// </summary>
        public int overflow = 5;
        public void Set(LifeInfo life)
        {
            if (life.MaxLife > overflow)
            {
                Discrete.gameObject.SetActive(false);
                Numbered.SetActive(true);
                // Negative life is clamped for display, so Life -1 with MaxLife 6 reads "0/6".
                HpLabel.text = string.Format("{0}/{1}", Math.Max(0, life.Life), life.MaxLife);
            }
            else
            {
                Discrete.gameObject.SetActive(true);
                Numbered.SetActive(false);
                // Passing true also collects inactive sprites, so ones hidden by an earlier call
                // can be shown again.
                var sprites = Discrete.GetComponentsInChildren<UISprite>(true);
                for (var i = 0; i < sprites.Length; ++i)
                {
                    if (i < life.MaxLife)
                    {
                        var sprite = sprites[i];
                        sprite.gameObject.SetActive(true);
                        // Example with 5 sprites, MaxLife 4, Life 2: sprites 0 and 1 are red and
                        // opaque, 2 and 3 are white at half alpha, and 4 is hidden.
                        if (i < life.Life)
                        {
                            sprite.spriteName = "taichi-red";
                            sprite.color = new Color(1f, 1f, 1f, 1f);
                        }
                        else
                        {
                            sprite.spriteName = "taichi-white";
                            sprite.color = new Color(1f, 1f, 1f, 0.5f);
                        }
                    }
                    else
                    {
                        sprites[i].gameObject.SetActive(false);
                    }
                }
                // Asks the UIGrid to lay out its children again, because the set of active sprites
                // may have changed.
                Discrete.repositionNow = true;
            }
        }
    }
}
