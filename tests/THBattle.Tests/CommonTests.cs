// Tests of J11-J16: chat, danmaku, message box, bug report, sound, UI helpers.
using System.Linq;
using THBattle.Scene.Common;
using THBattle.Scene.Common.Chat;
using THBattle.Scene.Lobby;
using UnityEngine;
using Xunit;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    /// <summary>
    /// The xUnit collection "host" runs these tests one at a time, never alongside other classes in
    /// the same collection.
    /// </summary>
    [Collection("host")]
    public class CommonTests
    {
        /// <summary>
        /// Returns the texts of the labels under the scene's Danmaku object, in the order
        /// GetComponentsInChildren gives them.
        /// </summary>
        static string[] Danmakus(string scene)
        {
            return Find(scene + "/Danmaku").GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
        }

        [Fact]
        public void J11_ChatKindsReachTheDanmaku_ChatBoxShowsTheToggledHistoryAndSends()
        {
            Lobby();
            // This game-type entry is added before the chats, and it must show only in the Game
            // view of the chat box.
            Danmaku.AddHistory("|B|cff0000ffc0|r", "game");
            // Five message kinds are sent: plain chat, chat_from with True (another colour), two
            // speaker broadcasts and a system message. Each one becomes one danmaku line.
            Do("py chat_from('bob', 'c1'); chat_from('bob', 'c2', True); speaker_from('beta', 'bob', 'c3'); "
                + "speaker_from('zeta', 'bob', 'c4'); system_msg('c5')");
            Frames(1);
            // In the expected lines, beta is shown as Beta while zeta stays lower-case, and
            // speaker lines carry the 『文々。新闻』 tag.
            var lines = new[] { "[FF0000]bob[-]：c1", "[9F5F9F]bob[-]：c2", "[208020]Beta[-][CC3299]『文々。新闻』[-][FF0000]bob[-]：c3",
                "[208020]zeta[-][CC3299]『文々。新闻』[-][FF0000]bob[-]：c4", "[FF0000][b]c5[-][-]" };
            Assert.Equal(lines, Danmakus("Lobby"));
            Do("click Lobby/ChatButton");
            Frames(1);
            // The default view wraps every line in black colour markup and ends with an empty
            // black line. EndsWith allows older history before these lines.
            Assert.EndsWith(string.Concat(lines.Select(l => "[000000]" + l + "[-]\n")) + "[000000][-]\n", Text("Lobby/ChatBox/History/Text"));
            Do("click Lobby/ChatBox/Views/Game");
            // The Game view ends with the AddHistory entry only, shown as a bold ff0000 c0.
            Assert.EndsWith("[000000][b][ff0000]c0[-][/b][-]\n[000000][-]\n", Text("Lobby/ChatBox/History/Text"));
            Do("click Lobby/ChatBox/Views/Chat");
            // Switching back to the Chat view shows the chat lines again, ending with the system
            // message c5.
            Assert.EndsWith("[000000]" + lines[4] + "[-]\n[000000][-]\n", Text("Lobby/ChatBox/History/Text"));

            Do("input Lobby/ChatBox/Input c6");
            // Out captures console output. Sending logs the executive call and closes the chat
            // box.
            var log = Out(() => Do("click Lobby/ChatBox/SendChat"));
            Assert.Contains("[executive] chat('c6')", log);
            Assert.Empty(All<ChatBox>());
            Do("click Lobby/ChatButton");
            Do("input Lobby/ChatBox/Input c7");
            log = Out(() => Do("click Lobby/ChatBox/SendSpeaker"));
            Assert.Contains("[executive] speaker('c7')", log);
            Frames(1);
            // The sent messages come back as danmaku after the first five: c6 as a chat from
            // tester, and c7 as a speaker line under Alpha.
            Assert.Equal(new[] { "[FF0000]tester[-]：c6", "[208020]Alpha[-][CC3299]『文々。新闻』[-][FF0000]tester[-]：c7" },
                Danmakus("Lobby").Skip(5));
        }

        [Fact]
        public void J12_DanmakuRowsReused_LabelsScrollAwayAndGo_HistoryPerType_ClearedByAGameScene()
        {
            Lobby();
            var d = Find("Lobby/Danmaku").GetComponent<Danmaku>();
            d.AddDanmaku("d1");
            Frames(1);
            d.AddDanmaku("d2");
            var labels = d.GetComponentsInChildren<UILabel>();
            // d1 and d2 take separate rows 23 units apart, at y 0 and y -23.
            Assert.Equal(new[] { 0f, -23f }, labels.Select(l => l.transform.localPosition.y));
            // The loop waits until d1 has scrolled left past its own width plus 30. d2 was added a
            // frame later, so it must not be past that point yet.
            while (labels[0].transform.localPosition.x >= -labels[0].width - 30)
                Frames(1);
            Assert.True(labels[1].transform.localPosition.x >= -labels[1].width - 30);
            d.AddDanmaku("d3", "game");
            // With d1 gone past the edge, the game-type d3 takes the row at y 0 again.
            Assert.Equal(0f, d.GetComponentsInChildren<UILabel>().Single(l => l.text == "d3").transform.localPosition.y);
            // History is kept per type: the default type ends with d1 and d2, and the game type
            // ends with d3.
            Assert.Equal(new[] { "d1", "d2" }, Danmaku.GetHistory().Skip(Danmaku.GetHistory().Count - 2));
            Assert.Equal("d3", Danmaku.GetHistory("game").Last());
            // After 102 more frames every label has left and been removed.
            Frames(102);
            Assert.Empty(d.GetComponentsInChildren<UILabel>());
            // Entering a game room clears both histories.
            Room("Duel");
            Assert.Empty(Danmaku.GetHistory());
            Assert.Empty(Danmaku.GetHistory("game"));
        }

        [Fact]
        public void J13_MessageBoxShowsTheButtonGroupCallsBackAndCloses()
        {
            Lobby();
            string got = null;
            // The OKCancel group shows two buttons, and the callback receives the name of the
            // clicked button.
            Accio.MessageBox.Show("j13 a", "OKCancel", r => got = r);
            Assert.Equal("j13 a", Text("Lobby/MessageBox/Content"));
            Assert.Equal(new[] { "OK", "Cancel" }, Find("Lobby/MessageBox/Buttons/OKCancel").GetComponentsInChildren<UIButton>().Select(b => b.name));
            Do("click Lobby/MessageBox/Buttons/OKCancel/Cancel");
            Assert.Equal("Cancel", got);
            Assert.Empty(Boxes());
            // Without a group, one OK button is shown under Buttons/OK.
            Accio.MessageBox.Show("j13 b");
            Assert.Single(Find("Lobby/MessageBox/Buttons").GetComponentsInChildren<UIButton>());
            Do("click Lobby/MessageBox/Buttons/OK/OK");
            Assert.Empty(Boxes());
        }

        [Fact]
        public void J14_BugReportPostsTheFormAndCloses()
        {
            Lobby();
            Room("Duel");
            var gid = PyOut("current_game().gameid");
            Do("click DuelRoom/BugReportButton");
            // A text of only whitespace is not sent: no [report] line from the web stub appears,
            // and Send stays enabled.
            Find("DuelRoom/BugReport/Input").GetComponent<UIInput>().value = " \n ";
            // The web stub prints its [report] line before it answers, and a WWW completes by the
            // first frame after it is created, so two frames are enough.
            var log = Out(() => { Do("click DuelRoom/BugReport/Send"); Frames(2); });
            Assert.DoesNotContain("[report]", log);
            Assert.True(Find("DuelRoom/BugReport/Send").GetComponent<UIButton>().isEnabled);
            Do("input DuelRoom/BugReport/Input j14 text");
            log = Out(() => { Do("click DuelRoom/BugReport/Send"); Frames(2); });
            // The web stub URL-decodes each field, turns + into a space and joins the fields with
            // spaces, so this line lists the posted form in order.
            Assert.Contains("[report] userid=" + Accio.WarpGate.GetAccount().UserId + " gameid=" + gid
                + " username=tester type=Unity text=j14 text", log);
            Assert.Empty(All<BugReport>());
            // After sending, some sound other than the BGM is playing.
            Assert.Contains(All<AudioSource>(), a => a.isPlaying && a.GetComponent<BGM>() == null);
        }

        [Fact]
        public void J15_BgmHandsOverAndFades_SEQueueBackToBack_NagOnce()
        {
            Lobby();
            Frames(20);
            var bgm = All<BGM>().Single().GetComponent<AudioSource>();
            Assert.Equal("bgm-Lobby", bgm.clip.name);
            Room("Duel");
            // Entering the room keeps the same AudioSource. The lobby clip first fades below 0.4,
            // then the room clip plays at volume 0.4.
            Assert.Equal(bgm, All<BGM>().Single().GetComponent<AudioSource>());
            Assert.True(bgm.volume < 0.4f && bgm.clip.name == "bgm-Lobby");
            Frames(20);
            Assert.True(bgm.volume == 0.4f && bgm.clip.name == "bgm-DuelRoom" && bgm.isPlaying);

            var se = All<SEQueue>().First();
            // Two half-second clips play back to back on two players. The second waits at time 0
            // while the first plays, and it starts once the first stops.
            se.PlayQueued(Example.CommonUi.Clip("j15-a", 0.5f));
            se.PlayQueued(Example.CommonUi.Clip("j15-b", 0.5f));
            Frames(2);
            Assert.True(se.Players[0].isPlaying && se.Players[0].clip.name == "j15-a");
            Assert.True(se.Players[1].clip.name == "j15-b" && se.Players[1].time == 0);
            Frames(10);
            Assert.True(!se.Players[0].isPlaying && se.Players[1].isPlaying && se.Players[1].time > 0);

            // Resetting lobby-news-read shows the New mark. After News is clicked, the mark stays
            // off even when the lobby is loaded again.
            PlayerPrefs.SetInt("lobby-news-read", 0);
            Lobby();
            Assert.True(Find("Lobby/UI/News/New").activeSelf);
            Do("click Lobby/UI/News");
            Assert.False(Find("Lobby/UI/News/New").activeSelf);
            Lobby();
            Assert.False(Find("Lobby/UI/News/New").activeSelf);
        }

        [Fact]
        public void J16_UiHelpers()
        {
            Lobby();
            Assert.True(Find("Lobby/UI/Background").activeSelf);
            Assert.False(Find("Lobby/UI/NewsPanel").activeSelf);
            Do("click Lobby/UI/News");
            Assert.True(Find("Lobby/UI/NewsPanel").activeSelf);
            // The homepage button's Application.OpenURL call shows up in the console output.
            Assert.Contains("Application.OpenURL(http://www.example.com/)", Out(() => Do("click Lobby/UI/NewsPanel/Homepage")));
            Do("click Lobby/UI/NewsPanel/Close");
            Assert.False(Find("Lobby/UI/NewsPanel").activeSelf);

            Do("click Lobby/UI/CreateGame");
            Assert.Equal(-10f, Find("Lobby/UI/CreateGameDialog").transform.localPosition.z);
            Do("click Lobby/UI/CreateGameDialog/Cancel");
            Assert.Empty(All<CreateGameDialog>());

            Do("click Lobby/ChatButton");
            // With the chat box open, every widget has its own depth, and no two share a value.
            var depths = All<UIWidget>().Select(w => w.depth).ToArray();
            Assert.Equal(depths.Length, depths.Distinct().Count());

            var ui = Find("Lobby/UI").transform;
            // Before the resize the UI scale is 1280/1136 ≈ 1.127. The 2272×1278 window, twice
            // 1136 wide, gives a scale of 2.
            Assert.Equal(1280f / 1136, ui.localScale.x, 3);
            Do("resize 2272 1278");
            Assert.Equal(2f, ui.localScale.x, 3);

            // Rec records the messages it receives. After 25 frames of holding there is no tooltip
            // yet; by frame 35 the tooltip has fired, and the release sends the false one.
            var rec = new GameObject("LongPress").AddComponent<Rec>();
            rec.gameObject.AddComponent<FireTooltipOnLongPress>();
            rec.SendMessage("OnPress", true);
            Frames(25);
            Assert.Empty(rec.Got);
            Frames(10);
            rec.SendMessage("OnPress", false);
            Assert.Equal(new[] { "tip:True", "tip:False" }, rec.Got);
            Object.Destroy(rec.gameObject);
        }
    }
}
