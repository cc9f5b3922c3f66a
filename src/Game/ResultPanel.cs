/*
 * Fills the end-of-game panel from a Python game object. It writes one colored line per player
 * with character name, username, identity and win or loss. It then picks a win or lose sprite and
 * caption depending on whether the local player is among the winners.
 */
using System;
using System.Linq;
using System.Text;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;
using Utils = THBattle.Core.Utils;

namespace THBattle.Scene.Game
{
    public class ResultPanel : MonoBehaviour
    {
        public UILabel Label;
        public UISprite Sprite;
        public UILabel CloseLabel;

        /// <summary>
        /// Game kept for a later-loaded ShowResultPanel to display on Start; that class clears it
        /// after use.
        /// </summary>
        public static PyObject LastGame;

        public void Set(PyObject g)
        {
            using (Accio.WarpGate.WithGIL()) {
                var sb = new StringBuilder();
                var players = g.attr("players");
                var winners = g.attr("winners");
                // Identity text is looked up in the game's ui_meta identity_table, keyed by each
                // player's identity type.
                foreach (var i in players) {
                    sb.Append(string.Format(
                        "[208020]{0}[000000]([ff3f3f]{1}[000000], [0000ff]{2}[000000], {3})\n",
                        i.attr("ui_meta").attr("char_name").As<string>(),
                        i.attr("account").attr("username").As<string>(),
                        g.attr("ui_meta").attr("identity_table")[i.attr("identity").attr("type")].As<string>(),
                        winners.Contains(i) ? "[ff3f3f]胜利[000000]" : "失败"
                    ));
                }
                Label.text = sb.ToString();
                if (winners.Contains(g.attr("me"))) {
                    Sprite.spriteName = "win";
                    CloseLabel.text = "你们的战斗力还是略低咩哈哈";
                } else {
                    Sprite.spriteName = "lose";
                    CloseLabel.text = "对面的脸不错嘛，嗯";
                }
                // The sprite is first sized to its image's native pixels, then scaled to 70%.
                Sprite.MakePixelPerfect();
                Sprite.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                // Depth normalization runs as a coroutine after the new widgets exist.
                StartCoroutine(Utils.NormalizeDepth());
            }
        }
    }
}
