// Example host: the UI root, the message box prefabs and the common parts every lobby or room scene has
// (danmaku, chat, invite, observe, server-disconnect logic, bug report, BGM), built in code.
using System.Collections.Generic;
using UnityEngine;
using THBattle;
using THBattle.Scene.Common;
using THBattle.Scene.Common.Chat;
using THBattle.Scene.Common.Helpers;
using THBattle.Scene.Common.MessageBox;
using THBattle.Scene.Game;
using THBattle.Scene.Lobby;

namespace Example
{
    public static class CommonUi
    {
        // ---- small builders
        public static GameObject Node(GameObject parent, string name, bool active = true)
        {
            // Unlike GamePrefabs.Node, this does not reset local position or scale after
            // parenting.
            var go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent.transform;
            if (!active)
                go.SetActive(false);
            return go;
        }

        public static GameObject Prefab(string name)
        {
            return EngineHost.NewPrefab(name);
        }

        /// <summary>
        /// Returns the widget itself so a sized component can be built in one expression.
        /// </summary>
        public static T Sized<T>(T w, int width, int height) where T : UIWidget
        {
            w.width = width;
            w.height = height;
            return w;
        }

        public static UIWidget Widget(GameObject p, string name, int w, int h, bool active = true)
        {
            return Sized(Node(p, name, active).AddComponent<UIWidget>(), w, h);
        }

        public static UILabel Label(GameObject p, string name, string text = "", bool active = true)
        {
            // Labels default to 300 by 20.
            var l = Sized(Node(p, name, active).AddComponent<UILabel>(), 300, 20);
            l.text = text;
            return l;
        }

        public static UISprite Sprite(GameObject p, string name, string sprite)
        {
            var s = Sized(Node(p, name).AddComponent<UISprite>(), 40, 40);
            s.spriteName = sprite;
            return s;
        }

        public static UIInput Input(GameObject p, string name)
        {
            var go = Node(p, name);
            // The input shows its value through the child Label it is given.
            var label = Label(go, "Label");
            var input = go.AddComponent<UIInput>();
            input.label = label;
            return input;
        }

        // A button whose onClick calls target.method, as a button wired in the editor does.
        public static UIButton Button(GameObject p, string name, MonoBehaviour target = null, string method = null)
        {
            // The EventDelegate names the method as a string on target. Without a target the
            // button has no handler.
            var b = Node(p, name).AddComponent<UIButton>();
            if (target != null)
                EventDelegate.Add(b.onClick, new EventDelegate(target, method));
            return b;
        }

        public static T Clicks<T>(GameObject p, string name) where T : Component
        {
            // Puts component T on the button's own object, for example a ClickToDestroy that
            // reacts to that button's click.
            return Button(p, name).gameObject.AddComponent<T>();
        }

        static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

        public static AudioClip Clip(string name, float seconds = 2f)
        {
            AudioClip c;
            // Clips are cached by name and recreated only if missing or destroyed. A later call
            // with the same name but a different length gets the first clip unchanged.
            if (!Clips.TryGetValue(name, out c) || c == null)
                Clips[name] = c = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
            return c;
        }

        public static GameObject CreateUiRoot(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<UIRoot>();
            go.AddComponent<UIPanel>();
            return go;
        }

        // ---- message box (the controller lives on the Accio object)
        public static void SetupMessageBox(MessageBoxController c)
        {
            // The message box prefab carries the MessageBox, an event sink, a content label and an
            // empty container that receives a button preset's buttons.
            var box = Prefab("MessageBox");
            Sized(box.AddComponent<UIWidget>(), 400, 200);
            var mb = box.AddComponent<MessageBox>();
            box.AddComponent<GameUIEventSink>();
            mb.ContentLabel = Label(box, "Content");
            mb.ButtonsContainer = Widget(box, "Buttons", 400, 50).transform;
            c.MessageBoxPrefab = box;
            // Two presets: "OK" with one button, and "OKCancel" with two.
            c.ButtonPresets = new[] { Preset("OK", "OK"), Preset("OKCancel", "OK", "Cancel") };
        }

        static MessageBoxController.ButtonPreset Preset(string name, params string[] results)
        {
            var g = Prefab(name);
            Sized(g.AddComponent<UIWidget>(), 400, 50);
            foreach (var r in results)
                Clicks<MessageBoxButton>(g, r).Result = r;
            return new MessageBoxController.ButtonPreset { Name = name, Prefab = g };
        }

        // ---- common parts of the lobby and the rooms; returns the scene's danmaku
        static GameObject _danmakuLabel, _chatBox, _bugReport;

        public static Danmaku AddCommon(GameObject uiRoot)
        {
            var dgo = Node(uiRoot, "Danmaku");
            // The danmaku area sits 640, 300 from the UI root, spanning 1280 by 300.
            dgo.transform.localPosition = new Vector3(640, 300, 0);
            var danmaku = dgo.AddComponent<Danmaku>();
            danmaku.Container = Sized(dgo.AddComponent<UIWidget>(), 1280, 300);
            danmaku.DanmakuLabelPrefab = DanmakuLabelPrefab();

            var common = Node(uiRoot, "Common");
            var chat = Node(common, "ChatLogic");
            // CoreEventWatcher and ChatLogic share one object. ChatLogic and ObserveLogic both get
            // this scene's danmaku.
            chat.AddComponent<CoreEventWatcher>();
            chat.AddComponent<ChatLogic>().Danmaku = danmaku;
            Node(common, "InviteLogic").AddComponent<InviteLogic>();
            Node(common, "ServerDisconnectLogic").AddComponent<ServerDisconnectLogic>();
            Node(common, "ObserveLogic").AddComponent<ObserveLogic>().Danmaku = danmaku;

            // Each button instantiates its cached prefab when clicked.
            Clicks<ClickToInstantiate>(uiRoot, "ChatButton").Prefab = ChatBoxPrefab();
            Clicks<ClickToInstantiate>(uiRoot, "BugReportButton").Prefab = BugReportPrefab();

            // Background music of this scene: hands its clip to the one already playing, if any.
            var bgo = new GameObject("BGM");
            var bgm = bgo.AddComponent<BGM>();
            var src = bgo.AddComponent<AudioSource>();
            src.clip = Clip("bgm-" + uiRoot.name, 60f);
            src.loop = true;
            // The source starts at the BGM component's Volume, read right after the component is
            // added.
            src.volume = bgm.Volume;
            bgm.Clips = new[] { new BGM.BgmItem { Name = uiRoot.name, Clip = src.clip } };
            return danmaku;
        }

        static GameObject DanmakuLabelPrefab()
        {
            // A destroyed prefab compares equal to null, so it is rebuilt on the next call.
            if (_danmakuLabel != null)
                return _danmakuLabel;
            var p = Prefab("DanmakuLabel");
            Sized(p.AddComponent<UILabel>(), 400, 20);
            return _danmakuLabel = p;
        }

        static GameObject ChatBoxPrefab()
        {
            if (_chatBox != null)
                return _chatBox;
            var p = Prefab("ChatBox");
            Sized(p.AddComponent<UIWidget>(), 600, 400);
            p.AddComponent<NormalizeDepthOnStart>();
            var box = p.AddComponent<ChatBox>();
            var history = Node(p, "History");
            box.HistoryScrollView = history.AddComponent<UIScrollView>();
            box.HistoryLabel = Label(history, "Text");
            var views = Node(p, "Views");
            // Group 101 makes Chat and Game exclusive toggles, and Chat starts on.
            View(views, "Chat", "default", box).value = true;
            View(views, "Game", "game", box);
            box.Input = Input(p, "Input");
            Button(p, "SendChat", box, "SendChat");
            Button(p, "SendSpeaker", box, "SendSpeaker");
            Clicks<ClickToDestroy>(p, "Close").Target = p;
            return _chatBox = p;
        }

        // onChange calls ChatBox.OnViewToggle(this toggle), as the editor wires it.
        static UIToggle View(GameObject views, string name, string type, ChatBox box)
        {
            var t = Node(views, name).AddComponent<UIToggle>();
            t.group = 101;
            // The view type, "default" or "game", is stored on the toggle's own object.
            t.gameObject.AddComponent<TagData>().StringValue = type;
            // The single parameter object is the toggle itself, so the handler is told which view
            // changed.
            t.onChange.Add(new EventDelegate(box, "OnViewToggle") { parameters = new[] { new EventDelegate.Parameter { obj = t } } });
            return t;
        }

        static GameObject BugReportPrefab()
        {
            if (_bugReport != null)
                return _bugReport;
            var p = Prefab("BugReport");
            Sized(p.AddComponent<UIWidget>(), 500, 300);
            p.AddComponent<NormalizeDepthOnStart>();
            var br = p.AddComponent<BugReport>();
            br.Input = Input(p, "Input");
            // The Send button calls Send on the same BugReport it is stored in.
            br.SendButton = Button(p, "Send", br, "Send");
            br.SentAudio = Clip("se-report-sent", 0.5f);
            // Close targets the prefab's root, so the whole box is destroyed.
            Clicks<ClickToDestroy>(p, "Close").Target = p;
            return _bugReport = p;
        }
    }
}
