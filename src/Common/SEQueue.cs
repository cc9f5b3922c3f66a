/*
 * Plays queued sound clips one after another on two alternating AudioSources. When the other
 * source is still sounding, the next clip is scheduled on the DSP clock to begin as it ends.
 * PlayQueued enqueues a clip and enables the component. Update starts at most one clip per frame
 * and disables itself once the queue is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace THBattle.Scene.Common
{
    using Core;

    public class SEQueue : MonoBehaviour
    {
        public AudioSource[] Players;
        Queue<AudioClip> _audioQueue;
        /// <summary>
        /// Index of the source to use next, either 0 or 1. It relies on Players holding at least
        /// two sources.
        /// </summary>
        int _flip;

        void Start()
        {
            _audioQueue = new Queue<AudioClip>();
        }

        void Update()
        {
            if (_audioQueue.Count == 0) {
                // Disabling stops Update from polling until PlayQueued re-enables the component.
                enabled = false;
                return;
            }

            var pa = Players[_flip];
            var pb = Players[1 - _flip];
            // If the next source is still busy, the clip waits for a later frame.
            if (pa.isPlaying) return;
            if (pb.isPlaying) {
                // Example: a 2.0 s clip at 1.5 s has 0.5 s left, so the next clip is scheduled 0.5
                // s after the current dspTime.
                var timeleft = pb.clip.length - pb.time;
                pa.clip = _audioQueue.Dequeue();
                pa.PlayScheduled(AudioSettings.dspTime + timeleft);
            } else {
                pa.clip = _audioQueue.Dequeue();
                pa.Play();
            }
            // Flipping means the source just started becomes "the other one" on the next call.
            _flip = 1 - _flip;
        }

        public void PlayQueued(AudioClip clip)
        {
            _audioQueue.Enqueue(clip);
            enabled = true;
        }
    }
}
