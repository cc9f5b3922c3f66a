/*
 * On click, opens a URL chosen by platform: Android and iPhone builds use their own fields, and
 * other platforms use DefaultUrl.
 */
using UnityEngine;

namespace THBattle.Scene.Common.Helpers
{
    public class ClickToNavigate : MonoBehaviour
    {
        public string iOSUrl;
        public string AndroidUrl;
        public string DefaultUrl;
        void OnClick()
        {
            string url;
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    url = AndroidUrl;
                    break;
                case RuntimePlatform.IPhonePlayer:
                    url = iOSUrl;
                    break;
                default:
                    url = DefaultUrl;
                    break;
            }
            // A null or empty platform URL falls back to DefaultUrl.
            if (string.IsNullOrEmpty(url))
                url = DefaultUrl;
            Application.OpenURL(url);
        }
    }
}
