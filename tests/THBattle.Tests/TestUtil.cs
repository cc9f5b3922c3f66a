// Shared helpers of the core, lobby and common tests: host commands, console capture, an event recorder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using THBattle.Core;
using THBattle.Scene.Common.MessageBox;
using UnityEngine;
using Xunit;

namespace THBattle.Tests
{
    // Records what reaches its object: system events (with the level they arrived in), game events, tooltips.
    [RequireComponent(typeof(CoreEventWatcher))]
    public class Rec : MonoBehaviour
    {
        public List<string> Got = new List<string>();
        void OnSystemEvent(SystemEvent e) { Got.Add(Application.loadedLevelName + ":" + e.EventName); }
        void OnGameEvent(GameEvent e) { Got.Add("game:" + e.EventName); }
        void OnTooltip(bool show) { Got.Add("tip:" + show); }
    }

    public static class U
    {
        // A host command that prints nothing when it works (click, input, py ...).
        public static void Do(string cmd)
        {
            var r = Host.Run(cmd);
            Assert.True(r == "", cmd + " => " + r);
        }

        public static string Out(Action a)
        {
            var old = Console.Out;
            var w = new StringWriter();
            Console.SetOut(w);
            try { a(); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        public static string PyOut(string expr) { return Out(() => Do("py print(" + expr + ")")).Trim(); }
        public static void Frames(int n) { EngineHost.Frames(n); }
        public static GameObject Find(string path) { return Host.Find(path); }
        public static string Text(string path) { return Find(path).GetComponent<UILabel>().text; }
        public static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }
        public static string[] Boxes() { return All<MessageBox>().Select(b => b.ContentLabel.text).ToArray(); }

        public static void Click(Component c)
        {
            c.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            Frames(1);
        }

        // A recorder that lives across level loads; destroy it at the end.
        public static Rec Recorder()
        {
            var go = new GameObject("Rec");
            UnityEngine.Object.DontDestroyOnLoad(go);
            return go.AddComponent<Rec>();
        }

        // Settles the session, leaves any room, logs in again if needed, drops pending events, loads a fresh Lobby.
        public static void Lobby()
        {
            Frames(3);
            Accio.WarpGate.ExitGame();
            Do("py if me is None: Warpgate.executive.auth('tester', 'secret')\ndel _events[:]");
            Application.LoadLevel("Lobby");
            Frames(3);
        }

        public static void Room(string mode)
        {
            Accio.WarpGate.CreateGame(mode, "test " + mode, false);
            Frames(3);
            Assert.Equal(mode + "Room", Application.loadedLevelName);
        }
    }
}
