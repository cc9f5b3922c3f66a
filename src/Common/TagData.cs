/*
 * Holds one integer and one string value set in the inspector.
 */
using UnityEngine;

namespace THBattle.Scene.Common
{
    using Common;
    using Core;

    public class TagData : MonoBehaviour
    {
        public int IntValue;
        public string StringValue;
    }
}
