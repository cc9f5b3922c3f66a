/*
 * Write-only switch that sets this sprite to "taichi-red" when on and "taichi-white" when off.
 */
using UnityEngine;

namespace THBattle.Scene.Common
{
    public class TaichiSprite : MonoBehaviour
    {
        public bool On
        {
            set {
                GetComponent<UISprite>().spriteName = value ? "taichi-red" : "taichi-white";
            }
        }
    }
}
