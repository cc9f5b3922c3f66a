/*
 * Lays out CardSprite children in a horizontal row inside this widget and tweens each one to its
 * slot. UpdateSprites brings the children in line with a card list by SyncId and sets enabled.
 * Update then runs Reposition on the next frame, and Reposition clears enabled again, so layout
 * happens once per request. After the tweens start, child widget depths are renumbered at end of
 * frame. Migrate moves a sprite between areas and re-lays out both.
 */
using System.Linq;
using System.Collections;

using UnityEngine;

namespace THBattle.Scene.Game.Card
{
    using Core;

    [RequireComponent(typeof(UIWidget))]
    public class CardArea : MonoBehaviour
    {
        public float CellWidth;
        /// <summary>
        /// The number of cards that squeeze into the area's width; past this count the spacing
        /// stops shrinking.
        /// </summary>
        public float OverflowSize;
        public float TweenDuration;
        public bool Center;
        public AnimationCurve TweenCurve;
        public GameObject SpritePrefab;

        /// <summary>
        /// Setting this true requests a single Reposition on the next Update.
        /// </summary>
        public bool RepositionNow
        {
            get { return enabled; }
            set { enabled = value; }
        }

        void Update()
        {
            Reposition();
        }

        [ContextMenu("Execute")]
        public void Reposition()
        {
            float step;
            var area_size = GetComponent<UIWidget>().localSize.x;
            var sprites = Sprites;
            // Case check, with width 300 and CellWidth 100: 3 cards fit at step 100. With 5 cards
            // and OverflowSize 10, step = (300-100)/4 = 50, so the last card ends at the right
            // edge. With 12 cards, step = 200/9 ≈ 22.2, so cards past the tenth run beyond the
            // area.
            if (sprites.Length * CellWidth <= area_size) step = CellWidth;
            else if (sprites.Length < OverflowSize)
                step = (area_size - CellWidth) / (sprites.Length - 1);
            else
                step = (area_size - CellWidth) / (OverflowSize - 1);

            // Centering shifts every slot left by half of step × count. Example: 3 cards at step
            // 100 are offset by 150.
            var center_offset = Center ? step * sprites.Length / 2f : 0;

            for (int i = 0; i < sprites.Length; ++i) {
                var dest = new Vector3(step * i - center_offset, 0,
                                       -5 * i);
                // LocationShift lets a card keep a personal offset from its grid slot.
                dest += sprites[i].LocationShift;
                var tween = TweenPosition.Begin(sprites[i].gameObject, TweenDuration, dest);
                tween.animationCurve = TweenCurve;
            }

            enabled = false;
            StartCoroutine(DoNormalizeDepth());
        }

        System.Collections.IEnumerator DoNormalizeDepth()
        {
            // Waiting until end of frame lets newly added children exist before depths are
            // renumbered from this widget's depth + 1.
            yield return new WaitForEndOfFrame();
            NGUITools.NormalizeWidgetDepths(GetComponentsInChildren<UIWidget>(),
                                            GetComponent<UIWidget>().depth + 1);
        }

        public void UpdateSprites(CardProxy[] cards)
        {
            // The first pass refreshes each existing sprite's display, then destroys any sprite
            // whose card SyncId is absent from the new list.
            var sprites = Sprites.ToArray();
            foreach (var sprite in sprites) {
                sprite.UpdateCardInfo();
                if (cards.FirstOrDefault(i => i.SyncId == sprite.Card.SyncId) == null)
                    NGUITools.Destroy(sprite.gameObject);
            }

            // Sprites are re-read, and a prefab instance is added only for cards with no sprite of
            // the same SyncId, so repeated calls do not duplicate sprites.
            sprites = Sprites.ToArray();
            foreach (var card in cards) {
                if (sprites.FirstOrDefault(i => i.Card.SyncId == card.SyncId) != null)
                    continue;
                var go = NGUITools.AddChild(gameObject, SpritePrefab);
                var sprite = go.GetComponent<CardSprite>();
                sprite.Card = card;
            }

            enabled = true;
        }

        public CardSprite[] Sprites
        {
            // Passing true includes inactive children as well.
            get { return GetComponentsInChildren<CardSprite>(true); }
        }

        public static void Migrate(CardSprite sprite, CardArea to)
        {
            var originalparent = sprite.GetComponentInParent<CardArea>();
            // Moving a sprite into the area it is already in does nothing.
            if (originalparent == to) return;
            sprite.transform.parent = to.transform;
            // collapse sprite position to the grid
            sprite.LocationShift = new Vector3(0, 0, 0);
            // This tells NGUI the widget's parent changed, so it is re-bound to the right panel.
            NGUITools.MarkParentAsChanged(sprite.gameObject);

            to.Reposition();
            // A sprite that was not under any CardArea triggers a layout of the target only.
            if (originalparent != null)
                originalparent.Reposition();
        }
    }
}
