/*
 * Toggles two lists of objects at startup: everything in Activate is switched on and everything in
 * Deactivate is switched off.
 */
using UnityEngine;

using THBattle.Core;

namespace THBattle.Scene.Common.Helpers
{
    using Core;

    public class SetActiveWhenPlaying : MonoBehaviour
    {
        public GameObject[] Activate;
        public GameObject[] Deactivate;

        void Start()
        {
            foreach (var go in Activate)
                go.SetActive(true);

            foreach (var go in Deactivate)
                go.SetActive(false);
        }
    }
}
