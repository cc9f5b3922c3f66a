// Tests of J4-J10 and J36: games list, create game, account, lobby logic, observe, invite, disconnect, online user row.
using System.Linq;
using THBattle.Scene.Common;
using THBattle.Scene.Lobby;
using UnityEngine;
using Xunit;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    /// <summary>
    /// Drives the lobby scene through scripted commands and Python snippets run on the test host,
    /// waits a few frames for the UI to catch up, then checks widgets, the loaded level, message
    /// boxes and the executive calls found in captured output. Each test calls Lobby() first so
    /// state from an earlier scene or dialog does not carry over. Python variables such as j4 and
    /// j8 keep game handles between Do calls within one test. The xUnit "host" collection stops
    /// these tests from running in parallel with other tests in that collection.
    /// </summary>
    [Collection("host")]
    public class LobbyTests
    {
        /// <summary>
        /// Single throws when the name is missing or repeated, so every test gives its games names
        /// no other test uses.
        /// </summary>
        static GameListItem Item(string name)
        {
            return All<GameListItem>().Single(i => i.Game.Name == name);
        }

        [Fact]
        public void J4_GamesListFillsMovesDropsAndClicks()
        {
            Lobby();
            Do("py j4 = add_game('Faith', 'J4 game', 3); add_game('Duel', 'J4 full', 2)");
            // Two frames let the games list rebuild after the lobby change before any item is
            // read.
            Frames(2);
            var item = Item("J4 game");
            Assert.Equal("Pending", item.transform.parent.name);
            Assert.Equal("thb-modelogo-faith", item.GameModeSprite.spriteName);
            Assert.Equal("信仰争夺战", item.GameModeNameLabel.text);
            Assert.Equal("J4 game", item.GameNameLabel.text);
            Assert.Equal("NO." + item.Game.Id, item.GameNoLabel.text);
            Assert.Equal("等待开始", item.GameStatusLabel.text);
            // Each indicator sprite name is compared from its eighth character on, so only the
            // part after the shared prefix is checked.
            Assert.Equal("red red red white white white", string.Join(" ", item.PlayerIndicatorGrid
                .GetComponentsInChildren<UISprite>().Select(s => s.spriteName.Substring(7))));

            Do("py _start(rooms[j4])");
            Frames(2);
            // Starting the room moves the same item under the Started parent, so the earlier
            // reference still points at a live item.
            Assert.Equal("Started", item.transform.parent.name);
            Assert.Equal("游戏中", item.GameStatusLabel.text);
            // A started game answers a click with query_gameinfo and an observe panel rather than
            // a join.
            var log = Out(() => Click(item));
            Assert.Contains("[executive] query_gameinfo(" + item.Game.Id + ")", log);
            Assert.Single(All<ObservePanel>());
            Click(Item("J4 full"));
            // Each click opens another panel instead of reusing the first, so the count reaches
            // two.
            Assert.Equal(2, All<ObservePanel>().Length);

            Do("py del rooms[j4]; _lobby_changed(); add_game('Identity', 'J4 open', 1)");
            Frames(2);
            // Unity overloads == so a destroyed component equals null; Assert.Null would not
            // detect the removal.
            Assert.True(item == null);
            var open = Item("J4 open");
            log = Out(() => Click(open));
            Assert.Contains("[executive] join_game(" + open.Game.Id + ")", log);
        }

        [Fact]
        public void J5_CreateGameDialogSendsModeNameAndInviteOnly()
        {
            Lobby();
            Do("click Lobby/UI/CreateGame");
            Frames(1);
            var d = All<CreateGameDialog>().Single();
            // The default room name is built from the current account name.
            Assert.Equal("tester的游戏", d.RoomNameInput.value);
            var selectors = d.GetComponentsInChildren<GameModeSelector>();
            Assert.Equal("Identity Faith Duel", string.Join(" ", selectors.Select(s => s.Game.ClassName)));
            // Exactly one mode toggle is on when the dialog opens.
            Assert.Equal("Identity", selectors.Single(s => s.GetComponent<UIToggle>().value).Game.ClassName);
            Assert.Equal("thb-modelogo-faith", selectors[1].GetComponent<UISprite>().spriteName);
            Click(selectors[1]);
            Do("input Lobby/UI/CreateGameDialog/RoomName J5 room");
            Do("click Lobby/UI/CreateGameDialog/InviteOnly");
            var log = Out(() => Do("click Lobby/UI/CreateGameDialog/Confirm"));
            // Arguments are mode class, room name and the invite-only flag in Python form.
            Assert.Contains("[executive] create_game('Faith', 'J5 room', True)", log);
            Assert.True(d == null);
        }

        [Fact]
        public void J6_AccountShownWithAvatar()
        {
            Lobby();
            // No avatar texture exists until an account message arrives.
            Assert.Null(Find("Lobby/UI/Account/Avatar").GetComponent<UITexture>().mainTexture);
            Do("py system('your_account', ['forum', 4242, 'j6', {'title': 'J6 title', 'credits': 1, 'games': 2, "
                + "'avatar': 'http://avatar.example/avatars/4242.png', 'drops': 0, 'badges': []}])");
            // Three frames give the avatar download time to finish; the log must show the GET and
            // a 200 status.
            var log = Out(() => Frames(3));
            Assert.Equal("j6", Text("Lobby/UI/Account/Name"));
            Assert.Equal("UID:4242", Text("Lobby/UI/Account/Uid"));
            Assert.Equal("J6 title", Text("Lobby/UI/Account/Title"));
            Assert.Contains("[web] GET http://avatar.example/avatars/4242.png -> 200", log);
            Assert.NotNull(Find("Lobby/UI/Account/Avatar").GetComponent<UITexture>().mainTexture);

            // After a round trip through a Duel room, the lobby name goes back to the test
            // account's own name.
            Room("Duel");
            Do("click DuelRoom/UI/Room/Exit");
            Frames(3);
            Assert.Equal("tester", Text("Lobby/UI/Account/Name"));
        }

        [Fact]
        public void J7_GameJoinedLoadsTheRoomWithTheEventPushedBack_ErrorsShowABox()
        {
            Lobby();
            // The try/finally block destroys the recorder even on failure, so it cannot keep
            // recording into later tests.
            var rec = Recorder();
            try {
                Accio.WarpGate.CreateGame("Faith", "J7", false);
                Frames(3);
                Assert.Equal("FaithRoom", Application.loadedLevelName);
                // The room scene receives game_joined again after the lobby does, and before
                // player_change.
                Assert.Equal(new[] { "Lobby:game_joined", "FaithRoom:game_joined", "FaithRoom:player_change" }, rec.Got);
            } finally {
                Object.Destroy(rec.gameObject);
            }
            Lobby();
            // Four lobby errors and one refusal each give one box; 'j7 text' has no known code and
            // is shown as it is.
            Do("py lobby_error('cant_join_game'); lobby_error('banned'); lobby_error('maoyu_limitation'); "
                + "lobby_error('j7 text'); system('observe_refused', 'bob')");
            Frames(2);
            Assert.Equal(new[] { "无法加入游戏！", "已经被请离，不能再次进入",
                "您现在是毛玉（试玩玩家），不能这样做。\n毛玉只能玩练习模式和KOF模式。", "j7 text", "bob 回绝了你的旁观请求" }, Boxes());
        }

        [Fact]
        public void J8_ObservePanelListsActivePlayers_RequestsGranted_ObserversInDanmaku()
        {
            Lobby();
            // The first seat is marked dropped, so only the second player should be listed in the
            // observe panel.
            Do("py j8 = add_game('Duel', 'J8', 2, started=True); set_state(rooms[j8].uids()[0], 'dropped')");
            // The uid is read from Python at once, before any frames run.
            var uid = PyOut("rooms[j8].uids()[1]");
            Frames(2);
            Click(Item("J8"));
            var names = Find("Lobby/ObservePanel/Players").GetComponentsInChildren<ObserveUserItem>().Select(i => i.NameLabel.text);
            Assert.Equal(new[] { PyOut("users[" + uid + "].username") }, names);
            var log = Out(() => Do("click Lobby/ObservePanel/Players/Player0"));
            Assert.Contains("[executive] observe_user(" + uid + ")", log);
            // Sending an observe request also adds a confirmation line to the danmaku history.
            Assert.Equal("观战请求已发送", Danmaku.GetHistory().Last());

            // Lobby() is called again so the new requests start from a clean scene.
            Lobby();
            var a = PyOut("_user('j8a').userid");
            var b = PyOut("_user('j8b').userid");
            Do("py request_observe('j8a')");
            Frames(1);
            Assert.Equal("玩家 j8a 希望旁观你的游戏，是否允许？\n旁观玩家可以看到你的手牌。", Boxes().Single());
            log = Out(() => Do("click Lobby/MessageBox/Buttons/OKCancel/OK"));
            Do("py request_observe('j8b')");
            Frames(1);
            // The log is appended to here, so both grant calls can be checked at the end.
            log += Out(() => Do("click Lobby/MessageBox/Buttons/OKCancel/Cancel"));
            Assert.Contains("[executive] observe_grant(" + a + ", True)", log);
            Assert.Contains("[executive] observe_grant(" + b + ", False)", log);

            // Enter and leave arrive one after the other, so the last two danmaku lines must be
            // the entry line and then the leave line.
            Do("py system('observer_enter', (5, 'eve', 'tester')); system('observer_leave', (5, 'eve', 'tester'))");
            Frames(1);
            Assert.Equal(new[] { "[b][ff0000]>> [-][/b][0000ff]eve[-][[9100ff]5[-]]趴在了[0000ff]tester[-]身后",
                "[b][ff0000]>> [-][/b][0000ff]eve[-]飘走了" }, Danmaku.GetHistory().Skip(Danmaku.GetHistory().Count - 2));
        }

        [Fact]
        public void J9_InviteShowsTheModeNameAndAnswers()
        {
            Lobby();
            Do("py invite_me('j9a', 'Faith')");
            Frames(1);
            // The invite box shows the mode's display name, not its class name.
            Assert.Equal("j9a 邀请你一起玩 信仰争夺战 模式", Boxes().Single());
            var log = Out(() => Do("click Lobby/MessageBox/Buttons/OKCancel/Cancel"));
            // The answer carries the room id of the user who sent the invite.
            Assert.Contains("[executive] invite_grant(" + PyOut("room_of(_user('j9a').userid).id") + ", False)", log);
            Assert.Empty(Boxes());
            Do("py invite_me('j9b', 'Duel')");
            Frames(1);
            log = Out(() => Do("click Lobby/MessageBox/Buttons/OKCancel/OK"));
            Assert.Contains("[executive] invite_grant(" + PyOut("room_of(_user('j9b').userid).id") + ", True)", log);
            // Accepting lets the room load, and two frames are enough for DuelRoom to appear.
            Frames(2);
            Assert.Equal("DuelRoom", Application.loadedLevelName);
        }

        [Fact]
        public void J10_ServerDroppedAndDisconnectButtonGoBackToServerSelect()
        {
            Lobby();
            Do("py drop()");
            Frames(1);
            Assert.Equal("已经与服务器断开链接，请重新启动游戏！", Boxes().Single());
            // OK on a dropped-connection box sends disconnect and loads ServerSelect at once.
            var log = Out(() => Do("click Lobby/MessageBox/Buttons/OK/OK"));
            Assert.Contains("[executive] disconnect()", log);
            Assert.Equal("ServerSelect", Application.loadedLevelName);
            // On the test host ServerSelect returns to Lobby within three frames, so the second
            // half starts in the lobby.
            Frames(3);
            Assert.Equal("Lobby", Application.loadedLevelName);
            log = Out(() => Do("click Lobby/UI/Disconnect"));
            Assert.Contains("[executive] disconnect()", log);
            Assert.Equal("ServerSelect", Application.loadedLevelName);
            // The Disconnect button leaves without showing any box.
            Assert.Empty(Boxes());
            Frames(3);
            Assert.Equal("Lobby", Application.loadedLevelName);
        }

        [Fact]
        public void J36_OnlineUserRowFilledColouredStretched_Recoloured()
        {
            Lobby();
            var row = Find("Lobby/UI/OnlineUserItem").GetComponent<OnlineUserItem>();
            // Set with frame, id, name and colour fills the row and stretches it, giving a width
            // of 1136.
            Do("call Lobby/UI/OnlineUserItem Set Lobby/UI/Frame 7 alice 1,0.5,0");
            Assert.Equal(7, row.UserId);
            Assert.Equal("alice", row.Label.text);
            Assert.Equal(new Color(1, 0.5f, 0), row.Background.color);
            Assert.Equal(1136, row.GetComponent<UIWidget>().width);
            // A Set call with only an RGBA colour recolours the background, alpha included.
            Do("call Lobby/UI/OnlineUserItem Set 0,0,1,0.5");
            Assert.Equal(new Color(0, 0, 1, 0.5f), row.Background.color);
        }
    }
}
