/*
 * Shows a character's status tags as a fixed pool of child sprites, each either static or
 * animated. Set asks the Python helper for the tag names and returns early when the comma-joined
 * list matches the last one shown. Otherwise it assigns the tags to sprites in order and hides the
 * sprites left over. SetSprite chooses animation or a static sprite from the entries in
 * Meta.AnimatedTags.
 */
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    public class Tags : MonoBehaviour
    {
        public UiMeta Meta;
        /// <summary>
        /// Comma-joined tag list from the last update, used to skip redrawing when nothing changed.
        /// </summary>
        string _lastTags;

        public void Set(CharacterProxy ch)
        {
            var labels = GetComponentsInChildren<UISprite>(true);
            using (Accio.WarpGate.WithGIL())
            {
                var displayTags = PythonEngine.ImportModule("gamepack.thb.unityhelpers.effects").InvokeMethod("get_display_tags", ch.Raw);
                // The Python result is converted recursively, and each element is expected to be a
                // string.
                var tags = ((object[])displayTags.AsRecursive()).Cast<string>().ToArray();
                var last = string.Join(",", tags);
                if (last == _lastTags)
                    return;
                _lastTags = last;
                var i = 0;
                // Tags beyond the number of child sprites are not shown.
                for (; i < Mathf.Min(tags.Length, labels.Length); ++i)
                {
                    labels[i].gameObject.SetActive(true);
                    SetSprite(labels[i], tags[i]);
                }
                for (; i < labels.Length; ++i)
                {
                    labels[i].gameObject.SetActive(false);
                }
            }
        }

        void SetSprite(UISprite sprite, string t)
        {
            // Entries are matched by prefix, so tag "a" would also match an entry for "ab". The
            // second comma field is a frame duration in milliseconds and must be a nonzero
            // integer.
            var frames = Meta.AnimatedTags.FirstOrDefault(i => i.StartsWith(t));
            var anim = sprite.GetComponent<UISpriteAnimation>();
            if (frames != null)
            {
                var frameDuration = int.Parse(frames.Split(',')[1]);
                // Example: an entry with "…,100" gives 1000 / 100 = 10 frames per second; integer
                // division truncates, so 300 gives 3.
                anim.framesPerSecond = 1000 / frameDuration;
                anim.namePrefix = t;
                anim.enabled = true;
            }
            else
            {
                sprite.GetComponent<UISpriteAnimation>().enabled = false;
                sprite.spriteName = t;
            }
        }
    }
}
