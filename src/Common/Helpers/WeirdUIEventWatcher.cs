/*
 * Relays NGUI's screen-resize event to this GameObject's own components as an OnScreenResize
 * message, and holds the subscription only while the component is enabled.
 */
using UnityEngine;

using THBattle.Core;

namespace THBattle.Scene.Common.Helpers
{
    using Core;

    public class WeirdUIEventWatcher : MonoBehaviour
    {
        void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps the static event from calling
            // into a disabled or destroyed component.
            UICamera.onScreenResize += ScreenResizeHandler;
        }

        void OnDisable()
        {
            UICamera.onScreenResize -= ScreenResizeHandler;
        }

        void ScreenResizeHandler()
        {
            // SendMessage reaches every component on this same GameObject that has an
            // OnScreenResize method.
            SendMessage("OnScreenResize");
        }
    }
}
