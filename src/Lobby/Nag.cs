/*
 * Shows an indicator until the object is first clicked and stores the click in PlayerPrefs under
 * PlayerPrefKey, so the indicator stays hidden in later sessions.
 */
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class Nag : MonoBehaviour
    {
        public string PlayerPrefKey;
        public GameObject NagIndicator;

        void Start()
        {
            // A missing key reads as 0, so the indicator is shown.
            NagIndicator.SetActive(PlayerPrefs.GetInt(PlayerPrefKey, 0) == 0);
        }

        void OnClick()
        {
            PlayerPrefs.SetInt(PlayerPrefKey, 1);
            PlayerPrefs.Save();
            NagIndicator.SetActive(false);
        }
    }
}
