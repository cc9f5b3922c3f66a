/*
 * On click, destroys Target through NGUITools, or this object itself when Target is unset.
 */
using UnityEngine;

namespace THBattle.Scene.Common.Helpers
{
    public class ClickToDestroy : MonoBehaviour
    {
        public GameObject Target;

        public void OnClick()
        {
            GameObject o = Target != null ? Target : gameObject;
            NGUITools.Destroy(o);
        }
    }
}
