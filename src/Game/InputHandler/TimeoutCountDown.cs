/*
 * Drains a progress bar over Seconds and calls notify once when time runs out. Starting resets the
 * remaining time and enables both the component and its object; Update, running only while
 * enabled, sets the bar to remaining divided by Seconds and, once time drops below zero, calls and
 * clears notify and disables itself.
 */
using UnityEngine;
using THBattle.Core;
using System;

namespace THBattle.Scene.Game.InputHandler
{
    [RequireComponent(typeof(UIProgressBar))]
    public class TimeoutCountDown : MonoBehaviour
    {
        public int Seconds;

        public Action notify;
        float _remaining;
        UIProgressBar _bar;

        void Start() {
            _bar = GetComponent<UIProgressBar>();
        }

        public void StartCountDown(int seconds) 
        {
            Seconds = seconds;
            StartCountDown(null);
        }

        public void StartCountDown(int seconds, Action callback)
        {
            Seconds = seconds;
            StartCountDown(callback);
        }

        public void StartCountDown(Action callback)
        {
            notify = callback;
            _remaining = Seconds;
            enabled = true;
            gameObject.SetActive(true);
            StartCoroutine(Utils.NormalizeDepth());
        }

        /// <summary>
        /// Clearing notify means a stopped countdown never fires; the bar keeps its last value.
        /// </summary>
        public void StopCountDown()
        {
            enabled = false;
            notify = null;
        }

        void Update() {
            _remaining -= Time.deltaTime;
            if (_remaining < 0f) {
                if(notify != null) 
                    notify();
                notify = null;
                enabled = false;
            }
            _bar.value = _remaining / Seconds;
        }
    }
}
