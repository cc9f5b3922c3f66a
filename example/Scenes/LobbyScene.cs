// Example host: the Lobby scene (games list, account, create-game dialog, news nag, disconnect) and its prefabs.
using UnityEngine;
using THBattle;
using THBattle.Scene.Common;
using THBattle.Scene.Common.Helpers;
using THBattle.Scene.Lobby;
using static Example.CommonUi;

namespace Example
{
    /// <summary>
    /// Builds the lobby scene in code; Build lays out the UI tree, and each private factory creates
    /// one prefab on first use and caches it in a static field, so repeated calls share one
    /// template.
    /// </summary>
    public static class LobbyScene
    {
        /// <summary>
        /// Cached prefab roots, one per factory method; each stays null until its factory first
        /// runs and is then returned as is on every later call, since nothing here resets them.
        /// </summary>
        static GameObject _item, _taichi, _observePanel, _createGame, _selector;

        public static void Build()
        {
            var root = CreateUiRoot("Lobby");
            var ui = Node(root, "UI");
            ui.AddComponent<UIPanel>();
            var scale = ui.AddComponent<AutoScale>();
            // AutoScale gets the root panel as its variable reference and a fixed 1136x640 frame
            // widget as its fixed reference.
            scale.Variable = root.GetComponent<UIPanel>();
            scale.Fixed = Widget(ui, "Frame", 1136, 640);

            var background = Sprite(ui, "Background", "lobby-bg");
            // The background starts inactive here; SetActiveWhenPlaying below lists it under
            // Activate.
            background.gameObject.SetActive(false);

            var list = Node(ui, "GamesList");
            // CoreEventWatcher forwards events by SendMessage to its own GameObject only, so it
            // must sit on the same object as GamesList for the list to receive OnGameEvent and
            // OnSystemEvent.
            list.AddComponent<CoreEventWatcher>();
            var gl = list.AddComponent<GamesList>();
            gl.StartedGamesGrid = Grid(list, "Started");
            gl.PendingGamesGrid = Grid(list, "Pending");
            // ItemPrefab also builds and caches the taichi and observe-panel prefabs through its
            // own calls.
            gl.ItemPrefab = ItemPrefab();

            var account = Node(ui, "Account");
            // Same pairing as the games list: the watcher shares an object with DisplayAccountInfo
            // so forwarded events reach it.
            account.AddComponent<CoreEventWatcher>();
            var ai = account.AddComponent<DisplayAccountInfo>();
            ai.Avatar = Sized(Node(account, "Avatar").AddComponent<UITexture>(), 64, 64);
            ai.NameLabel = Label(account, "Name");
            ai.UidLabel = Label(account, "Uid");
            ai.TitleLabel = Label(account, "Title");

            // The create-game button instantiates a dialog from the cached CreateGamePrefab
            // template.
            Clicks<ClickToInstantiate>(ui, "CreateGame").Prefab = CreateGamePrefab();

            // One row of the online users list, as its prefab instance stands in the scene.
            var row = Widget(ui, "OnlineUserItem", 200, 24).gameObject;
            var user = row.AddComponent<OnlineUserItem>();
            user.Background = Sprite(row, "Background", "online-user-bg");
            user.Label = Label(row, "Label");

            // The news panel is left open as a designer would; SetActiveWhenPlaying hides it at start.
            var news = Widget(ui, "NewsPanel", 600, 400).gameObject;
            Label(news, "Text", "欢迎来到示例大厅");
            // Close hides the news panel and the News button below shows it again, so both toggle
            // the same object in opposite directions.
            var close = Clicks<ClickToSetActive>(news, "Close");
            close.Target = news;
            close.SetActive = false;
            Clicks<ClickToNavigate>(news, "Homepage").DefaultUrl = "http://www.example.com/";
            var newsButton = Clicks<ClickToSetActive>(ui, "News");
            newsButton.Target = news;
            newsButton.SetActive = true;
            // The nag's indicator is a child sprite of the News button itself.
            var nag = newsButton.gameObject.AddComponent<Nag>();
            nag.PlayerPrefKey = "lobby-news-read";
            nag.NagIndicator = Sprite(newsButton.gameObject, "New", "new-mark").gameObject;

            // Placed on the UI node, it lists the background to switch on and the news panel to
            // switch off.
            var playing = ui.AddComponent<SetActiveWhenPlaying>();
            playing.Activate = new[] { background.gameObject };
            playing.Deactivate = new[] { news };

            Clicks<Disconnect>(ui, "Disconnect");

            // LobbyLogics goes on its own Logic node, and AddCommon runs last on the root after
            // the whole UI exists.
            Node(root, "Logic").AddComponent<LobbyLogics>();
            AddCommon(root);
        }

        /// <summary>
        /// Makes a grid with square cells; the default is 100, and the per-game players grid passes
        /// 20 for 20x20 cells.
        /// </summary>
        static UIGrid Grid(GameObject p, string name, int cell = 100)
        {
            var g = Node(p, name).AddComponent<UIGrid>();
            g.cellWidth = cell;
            g.cellHeight = cell;
            return g;
        }

        /// <summary>
        /// First call builds a 300x80 list item whose nested prefab fields point at the taichi and
        /// observe-panel templates; later calls return the same _item.
        /// </summary>
        static GameObject ItemPrefab()
        {
            if (_item != null)
                return _item;
            var p = Prefab("GameListItem");
            Sized(p.AddComponent<UIWidget>(), 300, 80);
            var item = p.AddComponent<GameListItem>();
            item.GameModeSprite = Sprite(p, "Logo", null);
            item.GameNameLabel = Label(p, "Name");
            item.GameNoLabel = Label(p, "No");
            item.GameModeNameLabel = Label(p, "Mode");
            item.GameStatusLabel = Label(p, "Status");
            item.PlayerIndicatorGrid = Grid(p, "Players", 20);
            item.TaichiPrefab = TaichiPrefab();
            item.ObservePanelPrefab = ObservePanelPrefab();
            // The assignment both fills the cache and returns the new prefab.
            return _item = p;
        }

        static GameObject TaichiPrefab()
        {
            if (_taichi != null)
                return _taichi;
            var p = Prefab("Taichi");
            Sized(p.AddComponent<UISprite>(), 16, 16).spriteName = "taichi-white";
            p.AddComponent<TaichiSprite>();
            return _taichi = p;
        }

        static GameObject ObservePanelPrefab()
        {
            if (_observePanel != null)
                return _observePanel;
            var p = Prefab("ObservePanel");
            Sized(p.AddComponent<UIWidget>(), 300, 400);
            var panel = p.AddComponent<ObservePanel>();
            panel.Buttons = Node(p, "Players").transform;
            // Six observer entries, Player0 to Player5, are created inactive under the Players
            // node.
            for (int i = 0; i < 6; i++) {
                var u = Clicks<ObserveUserItem>(panel.Buttons.gameObject, "Player" + i);
                u.NameLabel = Label(u.gameObject, "Name");
                u.gameObject.SetActive(false);
            }
            // Target points at the prefab root; when Unity instantiates the prefab it remaps
            // references inside the hierarchy, so each clone's Close button destroys that clone.
            Clicks<ClickToDestroy>(p, "Close").Target = p;
            return _observePanel = p;
        }

        static GameObject CreateGamePrefab()
        {
            if (_createGame != null)
                return _createGame;
            var p = Prefab("CreateGameDialog");
            Sized(p.AddComponent<UIWidget>(), 600, 400);
            var d = p.AddComponent<CreateGameDialog>();
            d.RoomNameInput = Input(p, "RoomName");
            d.InviteOnly = Node(p, "InviteOnly").AddComponent<UIToggle>();
            d.SelectorContainer = Grid(p, "Modes");
            d.SelectorPrefab = SelectorPrefab();
            // Confirm is bound to the dialog's OnConfirm method by name, while Cancel destroys the
            // dialog like the observe panel's Close.
            Button(p, "Confirm", d, "OnConfirm");
            Clicks<ClickToDestroy>(p, "Cancel").Target = p;
            return _createGame = p;
        }

        static GameObject SelectorPrefab()
        {
            if (_selector != null)
                return _selector;
            var p = Prefab("GameModeSelector");
            Sized(p.AddComponent<UISprite>(), 80, 80);
            var toggle = p.AddComponent<UIToggle>();
            // Every selector toggle shares group 102, so NGUI lets only one mode selector in the
            // dialog be checked at a time.
            toggle.group = 102;
            toggle.startsActive = true;
            p.AddComponent<GameModeSelector>();
            return _selector = p;
        }
    }
}
