/*
 * Inspector-filled data holder for tag names and for lists of named prefabs for input-handler and
 * parameter UIs.
 */
using System;
using UnityEngine;

namespace THBattle.Scene.Game
{
    public class UiMeta : MonoBehaviour
    {
        /// <summary>
        /// Serializable, so name–prefab pairs can be edited as inspector arrays.
        /// </summary>
        [Serializable]
        public class PrefabItem
        {
            public string Name;
            public GameObject Prefab;
        }

        public string[] AnimatedTags;
        public PrefabItem[] InputHandlerUIs;
        public PrefabItem[] ParamsUIs;
    }
}
