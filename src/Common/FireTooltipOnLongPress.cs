/*
 * Sends OnTooltip(true) once a press has lasted Duration seconds of real time. On release it sends
 * OnTooltip(false), but only if the tooltip fired. The component enables itself only while a press
 * is pending, so Update polls only then.
 */
using System;
using UnityEngine;

namespace THBattle.Scene.Common
{
    public class FireTooltipOnLongPress : MonoBehaviour
    {
        private bool _firing;
        public float Duration = 1.5f;
        private float _lastPress = -1f;

        void OnPress(bool pressed)
        {
            if (pressed)
            {
                _lastPress = Time.realtimeSinceStartup;
                enabled = true;
            }
            else
            {
                if (_firing) SendMessage("OnTooltip", false);
                _firing = false;
                enabled = false;
            }
        }

        void Update()
        {
            // -1 means no press has been recorded yet.
            if (Math.Abs(_lastPress - -1f) < 0.001)
            {
                enabled = false;
                return;
            }
            if (Time.realtimeSinceStartup - _lastPress > Duration)
            {
                _firing = true;
                SendMessage("OnTooltip", true);
                enabled = false;
                return;
            }
        }
    }
}
