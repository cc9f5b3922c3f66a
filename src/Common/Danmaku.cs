/*
 * Scrolling chat labels plus a static history per type that all instances share. AddDanmaku
 * records the text and spawns a label in the first free row. The label is a child of Container
 * that slides from x 0 to just past the container's left edge over Duration seconds and is
 * destroyed when the slide finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace THBattle.Scene.Common
{
    using Core;

    public class Danmaku : MonoBehaviour
    {
        public UIWidget Container;
        public float Duration = 5f;
        public GameObject DanmakuLabelPrefab;
        private static Dictionary<string, List<string>> _history = new Dictionary<string, List<string>>();

        public static void AddHistory(string text, string type = "default")
        {
            GetHistory(type).Add(text);
        }

        public static List<string> GetHistory(string type = "default")
        {
            List<string> l;
            // A missing type gets an empty list created and stored, so a caller can always add to
            // the result.
            if (!_history.TryGetValue(type, out l))
            {
                l = new List<string>();
                _history[type] = l;
            }
            return _history[type];
        }

        /// <summary>
        /// Null resets every type, and a name resets only that type. Lists are replaced rather than
        /// cleared, so lists returned earlier keep their contents.
        /// </summary>
        public static void ClearDanmakuHistory(string type)
        {
            if (type == null)
                _history = new Dictionary<string, List<string>>();
            else
                _history[type] = new List<string>();
        }

        public void AddThbCodeDanmaku(string text, string type = "default")
        {
            AddDanmaku(Utils.ThbCode2NguiBbCode(text), type);
        }

        public void AddDanmaku(string text, string type = "default")
        {
            // Only labels with x at or above -(width+30) count as taking a row. They are sorted by
            // y, highest first.
            var items = Container.transform.Cast<Transform>().Where(t =>
                {
                    var label = t.GetComponent<UILabel>();
                    return t.localPosition.x >= -label.width - 30;
                }).ToArray();
            Array.Sort(items, (a, b) => (int)(b.localPosition.y - a.localPosition.y));
            AddHistory(text, type);
            int h = DanmakuLabelPrefab.GetComponent<UILabel>().height + 3;
            // Row i has its top at y = -i*h. Row i is free when the i-th sorted label lies below
            // it. For example, with h=23 and labels at 0 and -46: row 0 is taken, and at row 1 -46
            // < -24, so the text goes at y 23.
            for (int i = 0; i < items.Length; i++)
            {
                var t = items[i];
                var y = i * h;
                if (t.localPosition.y < -y - 1)
                {
                    // we can put it here!
                    PlaceDanmaku(text, y);
                    return;
                }
            }
            // place this at the end
            PlaceDanmaku(text, h * items.Length);
        }

        void PlaceDanmaku(string text, float y)
        {
            GameObject go = NGUITools.AddChild(Container.gameObject, DanmakuLabelPrefab);
            go.transform.localPosition = new Vector3(0f, -y, 0f);
            UILabel l = go.GetComponent<UILabel>();
            l.text = text;
            TweenPosition.Begin(go, Duration, new Vector3(-Container.width - l.width, -y, 0f));
            EventDelegate.Add(go.GetComponent<TweenPosition>().onFinished, () => NGUITools.Destroy(go));
        }
    }
}
