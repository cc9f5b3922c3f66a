/*
 * Starts the shared depth-normalizing coroutine once, when this component starts.
 */
using UnityEngine;

using THBattle.Core;

namespace THBattle.Scene.Common.Helpers
{
    using Core;

    public class NormalizeDepthOnStart : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(Core.Utils.NormalizeDepth());
        }
    }
}
