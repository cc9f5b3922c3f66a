/*
 * Shows how many characters each side has left as two rows of indicator objects. The count is
 * refreshed on character switches and on action-stage actions.
 */
using static Accio;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class FaithRemainingIndicator : MonoBehaviour
    {
        /// <summary>
        /// Indicator objects in display order; the first h are active.
        /// </summary>
        public GameObject[] Hakurei;
        public GameObject[] Moriya;

        void OnGameEvent(GameEvent ev)
        {
            switch (ev.EventName)
            {
                case "switch_character":
                case "action_stage_action":
                    using (Accio.WarpGate.WithGIL())
                    {
                        // Returns a pair of counts: the first drives Hakurei, the second Moriya.
                        var r = ev.Game.InvokeMethod("get_remaining_characters");
                        var h = r[0].As<int>();
                        var m = r[1].As<int>();
                        // If either count is negative, both rows keep their previous state.
                        if (h >= 0 && m >= 0)
                        {
                            for (var i = 0; i < Hakurei.Length; ++i)
                            {
                                // Example: with 4 objects and h = 2, objects 0 and 1 are shown and
                                // 2 and 3 are hidden.
                                Hakurei[i].SetActive(i < h);
                            }
                            for (var i = 0; i < Moriya.Length; ++i)
                            {
                                Moriya[i].SetActive(i < m);
                            }
                        }
                        // Releases the returned Python object while the GIL is still held.
                        r.Dispose();
                    }
                    break;
            }
        }
    }
}
