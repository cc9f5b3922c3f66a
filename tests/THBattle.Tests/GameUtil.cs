// Shared helpers of the game room tests: a started, live game and short ways to its parts.
using System.Linq;
using System.Text.RegularExpressions;
using THBattle.Scene.Game;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Character;
using UnityEngine;
using Xunit;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    public static class GU
    {
        // Lobby, then a new room of the mode where two players sit already (so I am third in seat
        // order: seat i shows P((i + 2) % n)), started and live. Returns what the stand-in printed.
        public static string Live(string mode = "Identity")
        {
            Lobby();
            Do("py _j = add_game('" + mode + "', 'live', 2)\nWarpgate.executive.join_game(_j)");
            Frames(3);
            Assert.Equal(mode + "Room", Application.loadedLevelName);
            return Out(() => Py("start_game()", "live()"));
        }

        // Each py line, then a few frames.
        public static void Py(params string[] lines)
        {
            foreach (var l in lines) {
                Do("py " + l);
                Frames(3);
            }
        }

        // The [input] lines the stand-in prints while the lines run (a click, n frames), card sync ids left out.
        public static string Log(params string[] lines) { return Inputs(Out(() => Py(lines))); }
        public static string ClickLog(string path) { return Inputs(Out(() => Click(path))); }
        public static string Wait(int n) { return Inputs(Out(() => Frames(n))); }
        public static string Sent(string set, string trans, string v) { return "[input] " + set + ": " + v + "\n[input] finished " + trans + ": " + v; }
        static string Inputs(string s) { return Regex.Replace(string.Join("\n", s.Split('\n').Where(l => l.StartsWith("[input]"))), @" #\d+>", ">"); }
        public static string Lvl { get { return Application.loadedLevelName; } }
        public static GameObject R(string path) { return Find(Lvl + "/UI/" + path); }
        public static string Lbl(string path) { return R(path).GetComponent<UILabel>().text; }
        public static void Click(string path) { Do("click " + Lvl + "/UI/" + path); }
        public static bool On(string path) { return R(path).activeInHierarchy; }
        public static bool Enabled(string button) { return R("Operation/Buttons/" + button).GetComponent<UIButton>().isEnabled; }
        public static T In<T>(string path) { return R(path).GetComponentInChildren<T>(); }
        public static int Kids(string path) { return R(path).transform.childCount; }
        public static CardArea Area(string path) { return R(path).GetComponent<CardArea>(); }

        public static CharacterCard Seat(int i)
        {
            return UnityEngine.Object.FindObjectOfType<GameUI>().GcpPositioners[i].GetChild(0).GetComponent<CharacterCard>();
        }

        // "image suit number" sprite names of a card sprite.
        public static string Face(CardSprite s)
        {
            return s.GetComponent<UISprite>().spriteName + " " + s.SuitSprite.spriteName + " " + s.NumberSprite.spriteName;
        }

        public static string Faces(CardArea a) { return string.Join(", ", a.Sprites.Select(Face)); }
    }
}
