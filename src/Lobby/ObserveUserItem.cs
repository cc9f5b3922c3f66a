/*
 * One entry of the observe panel. It holds an account's name and uid; on click it posts a notice
 * to any Danmaku in the scene and sends an observe request for that uid.
 */
using static Accio;
using System;
using THBattle.Core;
using THBattle.Scene.Common;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class ObserveUserItem : MonoBehaviour
    {
        public UILabel NameLabel;

        int _uid;

        public void Set(AccountInfo acc)
        {
            NameLabel.text = acc.Username;
            _uid = acc.UserId;
        }

        void OnClick()
        {
            var danmaku = UnityEngine.Object.FindObjectOfType<Danmaku>();
            // The notice is skipped when no Danmaku exists, but the request is sent regardless.
            if (danmaku != null)
                danmaku.AddDanmaku("观战请求已发送", "default");
            Accio.WarpGate.ObserveUser(_uid);
        }
    }
}
