/*
 * Plays background music on an object that survives scene loads. A newly started BGM that finds
 * another BGM hands over its clip list and clip, then destroys itself. Switch fades the track out
 * and then swaps in the new clip at Volume. FadeOut uses the same fade and then destroys the
 * object. Whether music plays on start depends on the "bgm" PlayerPref, which defaults to 1 (on).
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace THBattle.Scene.Common
{
    public class BGM : MonoBehaviour
    {
        [Serializable]
        public class BgmItem
        {
            public string Name;
            public AudioClip Clip;
        }

        public BgmItem[] Clips;
        public float Volume = 0.4f;
        private bool _disabled;

        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                if (value)
                {
                    GetComponent<AudioSource>().Stop();
                }
                else
                {
                    GetComponent<AudioSource>().Play();
                }
            }
        }

        void Start()
        {
            // The first other BGM found takes over. It gets this scene's Clips and switches to
            // this object's clip, then this duplicate is destroyed. If the clip is the same, the
            // music keeps playing without a restart.
            BGM[] bgms = FindObjectsOfType<BGM>();
            foreach (BGM bgm in bgms)
            {
                if (bgm == this) continue;
                bgm.Clips = Clips;
                bgm.Switch(GetComponent<AudioSource>().clip);
                Destroy(gameObject);
                return;
            }
            if (PlayerPrefs.GetInt("bgm", 1) == 1)
            {
                GetComponent<AudioSource>().PlayDelayed(1f);
            }
            DontDestroyOnLoad(gameObject);
        }

        public void FadeOut()
        {
            StartCoroutine(_FadeOut(() => Destroy(gameObject)));
        }

        public void Switch(string bgmName)
        {
            // First throws when no item has that name.
            var clip = Clips.First(c => c.Name == bgmName).Clip;
            Switch(clip);
        }

        public void Switch(AudioClip clip)
        {
            // If the clip is already loaded, nothing happens, so asking for the current track
            // neither fades it nor restarts it.
            if (clip == GetComponent<AudioSource>().clip) return;
            StartCoroutine(_FadeOut(() =>
                                        {
                                            GetComponent<AudioSource>().volume = Volume;
                                            GetComponent<AudioSource>().clip = clip;
                                            if (_disabled)
                                                GetComponent<AudioSource>().Stop();
                                            else
                                                GetComponent<AudioSource>().Play();
                                        }));
        }

        IEnumerator _FadeOut(Action action)
        {
            var v = GetComponent<AudioSource>().volume;
            // Nine steps 0.1 s apart take the volume to 0.9v, 0.8v … 0.1v, about 0.9 s in all. The
            // action then runs; Switch restores Volume there.
            for (int i = 9; i > 0; i--)
            {
                GetComponent<AudioSource>().volume = v * i / 10;
                yield return new WaitForSeconds(.1f);
            }

            action();
        }
    }
}
