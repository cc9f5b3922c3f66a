namespace THBattle.Core {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;

    public static class Utils {
        /// <summary>
        /// Waits for the frame's new widgets, then renumbers all widget depths.
        /// </summary>
        public static IEnumerator NormalizeDepth() {
            yield return new WaitForEndOfFrame();
            NGUITools.NormalizeWidgetDepths();
        }

        public static IEnumerator DestroyAfter(GameObject go, float seconds) {
            yield return new WaitForSeconds(seconds);
            NGUITools.Destroy(go);
        }

        /// <summary>
        /// |B starts bold, |cRRGGBBAA starts a color, |r closes what is open, || is a bar.
        /// </summary>
        public static string ThbCode2NguiBbCode(string text) {
            var sb = new StringBuilder();
            var open = new Stack<string>();
            for (int i = 0; i < text.Length; i++) {
                if (text[i] != '|' || i + 1 >= text.Length) {
                    sb.Append(text[i]);
                    continue;
                }
                var c = text[++i];
                if (c == 'B') {
                    sb.Append("[b]");
                    open.Push("[/b]");
                } else if (c == 'c' && i + 8 < text.Length) {
                    sb.Append("[").Append(text, i + 1, 6).Append("]");
                    open.Push("[-]");
                    i += 8;
                } else if (c == 'r') {
                    while (open.Count > 0)
                        sb.Append(open.Pop());
                } else {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Pairs two arrays sorted by compare. Key null: only in b; Value null: only in a.
        /// </summary>
        public static IEnumerable<KeyValuePair<TA, TB>> MatchArray<TA, TB>(TA[] a, TB[] b, Func<TA, TB, int> compare)
            where TA : class where TB : class {
            int i = 0, j = 0;
            while (i < a.Length || j < b.Length) {
                int r = i >= a.Length ? 1 : j >= b.Length ? -1 : compare(a[i], b[j]);
                if (r < 0)
                    yield return new KeyValuePair<TA, TB>(a[i++], null);
                else if (r > 0)
                    yield return new KeyValuePair<TA, TB>(null, b[j++]);
                else
                    yield return new KeyValuePair<TA, TB>(a[i++], b[j++]);
            }
        }
    }
}
