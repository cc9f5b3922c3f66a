/*
 * On click, adds a Prefab instance as a child of Target at local (0, 0, z). If Target is unset,
 * Start sets it to the nearest parent UIPanel's object.
 */
using UnityEngine;

namespace THBattle.Scene.Common.Helpers
{
    public class ClickToInstantiate : MonoBehaviour
    {
        public GameObject Target;
        public GameObject Prefab;
        public float z = -10;

        void Start()
        {
            if (Target == null)
                Target = GetComponentInParent<UIPanel>().gameObject;
        }

        void OnClick()
        {
            GameObject go = NGUITools.AddChild(Target, Prefab);

            go.transform.localPosition = new Vector3(0, 0, z);
        }
    }
}
