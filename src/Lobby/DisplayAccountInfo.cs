/*
 * Shows the account's name, UID and title when the your_account event arrives, then loads the
 * avatar image from its URL in a coroutine.
 */
using System.Collections;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class DisplayAccountInfo : MonoBehaviour
    {
        public UITexture Avatar;
        public UILabel NameLabel;
        public UILabel TitleLabel;
        public UILabel UidLabel;

        void OnSystemEvent(SystemEvent ev)
        {
            if (ev.EventName != "your_account") return;
            var info = AccountInfo.Parse(ev.Arg);
            NameLabel.text = info.Username;
            UidLabel.text = "UID:" + info.UserId;
            TitleLabel.text = info.Title;
            StartCoroutine(ShowAvatar(info.Avatar));
        }

        IEnumerator ShowAvatar(string url)
        {
            var req = new WWW(url);
            yield return req;
            // The texture is assigned only once the request has finished.
            Avatar.mainTexture = req.texture;
        }
    }
}
