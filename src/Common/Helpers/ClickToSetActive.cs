/*
 * On click, activates or deactivates Target according to the SetActive flag.
 */
using UnityEngine;

namespace THBattle.Scene.Common.Helpers
{
    public class ClickToSetActive : MonoBehaviour
    {
        public GameObject Target;
        public bool SetActive;

        private void OnClick()
        {
            Target.SetActive(SetActive);
        }
    }
}
