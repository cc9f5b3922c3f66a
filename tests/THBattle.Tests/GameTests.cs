// Tests of J17, J24, J35: game scene flow, game input routing, result panel.
using System.Linq;
using THBattle.Scene.Game;
using THBattle.Scene.Game.InputHandler;
using UnityEngine;
using Xunit;
using static THBattle.Tests.GU;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    [Collection("host")]
    public class GameTests
    {
        [Fact]
        public void J17_GameStartedRotatesSeatsToMeAndIgnites_PlayerChange_EndCrashLeaveFlee()
        {
            // Live returns the log of starting the game, which must contain the ignite call.
            var log = Live();
            Assert.Contains("[executive] ignite(<Identity #", log);
            // me third in seat order: seat i shows player (i + 2) % 5, name and character alike
            var names = PyOut("' '.join(p.account.username for p in G().players)").Split(' ');
            var ports = PyOut("' '.join(p.ui_meta.port_image for p in G().players)").Split(' ');
            Assert.Equal("tester", names[2]);
            for (int i = 0; i < 5; i++) {
                Assert.Equal(names[(i + 2) % 5], Seat(i).Player.Account.Username);
                Assert.Equal(ports[(i + 2) % 5], Seat(i).AvatarSprite.spriteName);
            }

            // Player 0 sits in seat 3 because (3 + 2) % 5 = 0, so that player's state changes show
            // on Seat(3).
            Py("set_state('" + names[0] + "', 'dropped')");
            Assert.True(Seat(3).DroppedIndicator.activeSelf);
            Py("set_state('" + names[0] + "', 'fleed')");
            Assert.True(Seat(3).FleedIndicator.activeSelf);
            Py("set_state('" + names[0] + "', 'ingame')");
            Assert.False(Seat(3).DroppedIndicator.activeSelf || Seat(3).FleedIndicator.activeSelf);

            var old = Seat(0);
            Py("end_game()");
            // end_game destroys the old seats and returns to IdentityRoom, whose new seats have no
            // player.
            Assert.True(old == null);
            Assert.Equal("IdentityRoom", Lvl);
            Assert.Null(Seat(0).Player);

            Py("start_game()", "crash()");
            Assert.Equal("IdentityRoom", Lvl);
            // After a crash the room stays loaded and shows exactly one message box, which
            // includes the game id printed for _j. Pressing OK leads to the lobby, which shows the
            // account name and a non-empty game list.
            Assert.Equal("游戏逻辑已经崩溃，请退出房间！\n这是不正常的状态，你可以报告bug。\n游戏ID：" + PyOut("_j"), Boxes().Single());
            Do("click IdentityRoom/MessageBox/Buttons/OK/OK");
            Frames(2);
            Assert.Equal("Lobby", Lvl);
            Assert.Equal("tester", Text("Lobby/UI/Account/Name"));
            Assert.NotEmpty(All<THBattle.Scene.Lobby.GameListItem>());

            Live();
            // Both being kicked and calling ExitGame end in the lobby. ExitGame also logs
            // exit_game() to the executive.
            Py("kick_me()");
            Assert.Equal("Lobby", Lvl);

            Live();
            log = Out(() => { Accio.WarpGate.ExitGame(); Frames(3); });
            Assert.Contains("[executive] exit_game()", log);
            Assert.Equal("Lobby", Lvl);
        }

        [Fact]
        public void J24_HandlerOnlyWhenInvolved_NoHandlerFinishesAtOnce_ReentryReplaces_EventsRouted()
        {
            Live();
            // A transaction that does not involve this player creates no handler. An input with no
            // handler at all finishes at once with None.
            Py("t = begin('ChooseGirl', involved=[P(1)])");
            Assert.Equal(0, Kids("Input/Center"));
            Assert.Contains("[input] finished NoSuchInput: None", Log("ask('NoSuchInput')"));

            Py("t = begin('ChooseGirl', chars=['Reimu', 'Marisa'])");
            var h = In<UIChooseGirl>("Input/Center");
            Assert.NotNull(h);
            // Emitting the begin event again replaces the handler: the old one is destroyed and
            // exactly one new one sits under Input/Center.
            Py("gemit('user_input_transaction_begin', t)");
            Assert.True(h == null);
            h = In<UIChooseGirl>("Input/Center");
            Assert.Equal(1, Kids("Input/Center"));

            // The prompt follows who is acting. It first waits for P(1), then waits for the others
            // once that prompt is done, and finally asks this player.
            Py("o = prompt(t, actor=P(1))");
            Assert.Equal("等待" + PyOut("P(1).account.username") + "选择角色", h.Prompt.text);
            Py("done(o)");
            Assert.Equal("等待其他玩家操作", h.Prompt.text);
            Py("m = prompt(t)");
            Assert.Equal("请你选择一名角色", h.Prompt.text);
            // Ending the transaction destroys the handler and leaves Input/Center empty.
            Py("end_transaction(t)");
            Assert.True(h == null);
            Assert.Equal(0, Kids("Input/Center"));
        }

        [Fact]
        public void J35_ResultPanelOnFinish_KeptResultShowsInTheNextScene()
        {
            Live();
            // Player 0 wins, so this player's panel shows the lose sprite. Each player's line
            // lists the character, account, role and result, with the winners' result highlighted.
            Py("finish_game([0])");
            var p = In<ResultPanel>("Results");
            Assert.Equal("lose", p.Sprite.spriteName);
            Assert.Equal("对面的脸不错嘛，嗯", p.CloseLabel.text);
            Assert.StartsWith("[208020]博丽灵梦[000000]([ff3f3f]" + PyOut("P(0).account.username") + "[000000], [0000ff]主公[000000], [ff3f3f]胜利[000000])\n", p.Label.text);
            Assert.Contains("[208020]十六夜咲夜[000000]([ff3f3f]tester[000000], [0000ff]忠臣[000000], 失败)\n", p.Label.text);

            // A second panel is added under Results, so the last one is the one checked.
            Py("finish_game(['tester'])");
            p = R("Results").GetComponentsInChildren<ResultPanel>().Last();
            Assert.Equal("win", p.Sprite.spriteName);
            Assert.Equal("你们的战斗力还是略低咩哈哈", p.CloseLabel.text);
            var text = p.Label.text;

            // end_game destroys the panel. The next scene shows a new panel with the same text,
            // and after that LastGame is cleared.
            Py("end_game()");
            Assert.True(p == null);
            Assert.Equal(text, In<ResultPanel>("Results").Label.text);
            Assert.Null(ResultPanel.LastGame);
        }
    }
}
