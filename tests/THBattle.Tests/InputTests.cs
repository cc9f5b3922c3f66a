// Tests of J25-J32: the input handlers send their result to the inputlet and finish the input.
using System.Linq;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.InputHandler;
using UnityEngine;
using Xunit;
using static THBattle.Tests.GU;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    [Collection("host")]
    public class InputTests
    {
        /// <summary>
        /// The path prefix under which the centre input handlers are looked up.
        /// </summary>
        const string C = "Input/Center/";

        [Fact]
        public void J25_ActionStage_PassiveRecommendation_CancelTimeout_RejectDontCare()
        {
            Live();
            // Confirm starts disabled and only Cancel is usable. Selecting a card changes the
            // prompt and shows Seat(1)'s selector but not Seat(0)'s.
            Py("deal(ME(), 3)", "i = ask('ActionStageAction')");
            var h = In<UIDoActionStage>("Input/Action");
            Assert.Equal("请选择要使用的牌或技能", h.Prompt.text);
            Assert.False(Enabled("Confirm"));
            Assert.True(Enabled("Cancel"));
            Click("Operation/Hand/Card#0");
            Assert.Equal("请选择弹幕的目标", h.Prompt.text);
            Assert.True(Seat(1).Selector.activeSelf);
            Assert.False(Seat(0).Selector.activeSelf);
            Click("Seats/2/CharacterCard/Selector");
            Assert.True(Enabled("Confirm"));
            Click("Seats/1/CharacterCard/Selector");
            Assert.True(Enabled("Confirm"));
            Assert.Equal("对|c208020ff【魂魄妖梦】|r使用弹幕", h.Prompt.text);
            // Confirm sends the skills, the cards, the targets and an empty parameter dictionary.
            // The handler is gone two frames later.
            Assert.Equal(Sent("set_result", "ActionStageAction", "[[], [<AttackCard SA>], [<Youmu " + PyOut("P(3).account.username") + ">], {}]"), ClickLog("Operation/Buttons/Confirm"));
            Frames(2);
            Assert.Equal(0, Kids("Input/Action"));

            // The passive ask recommends the graze card, so Confirm can send it without any card
            // being clicked.
            Py("i = ask('AskForCard')");
            Assert.Equal("打出|c0000ffff♥A 擦弹|r", In<UIDoPassiveAction>("Input/Action").Prompt.text);
            Assert.Equal(Sent("set_result", "AskForCard", "[[], [<GrazeCard HA>], [], {}]"), ClickLog("Operation/Buttons/Confirm"));

            Py("i = ask('ActionStageAction')");
            // Both Cancel and a 1-second timeout finish with None. Wait(20) collects the line
            // logged by the timeout.
            Assert.Equal("[input] finished ActionStageAction: None", ClickLog("Operation/Buttons/Cancel"));
            Assert.Equal("[input] finished AskForCard: None", Log("i = ask('AskForCard', timeout=1)") + Wait(20));
            Assert.Equal(0, Kids("Input/Action"));

            // no reject card: cancelled at once; "don't care" skips later asks about the same action
            Assert.Equal("[input] finished AskForRejectAction: None", Log("ask('AskForRejectAction')"));
            // After DontCare is pressed, a later ask about the same action object t finishes at
            // once. A new Action with the same two players opens the handler again.
            Py("deal(ME(), 2)", "t = actions.Action(P(1), P(3)); i = ask('AskForRejectAction', target_act=t)");
            Assert.Equal("打出|c0000ffff♠2 好人卡|r", In<UIDoRejectCardResponse>("Input/Action").Prompt.text);
            Assert.Equal("[input] finished AskForRejectAction: None", ClickLog("Operation/Buttons/DontCare"));
            Assert.Equal("[input] finished AskForRejectAction: None", Log("ask('AskForRejectAction', target_act=t)"));
            Py("ask('AskForRejectAction', target_act=actions.Action(P(1), P(3)))");
            Assert.NotNull(In<UIDoRejectCardResponse>("Input/Action"));
        }

        [Fact]
        public void J26_ChooseOption_ButtonsFromUiMeta_FallbackWithoutIt_Timeout()
        {
            Live();
            // The buttons come from the (label, value) pairs but appear in reverse order, so
            // button #1 is 是 and sends 'yes'.
            Py("i = ask('ChooseOption', buttons=[(u'是', 'yes'), (u'否', 'no')], prompt=u'要发动吗？')");
            var h = In<UIChooseOption>(C);
            Assert.Equal("要发动吗？", h.Prompt.text);
            Assert.Equal(new[] { "否", "是" }, h.ButtonArea.GetComponentsInChildren<ChooseOptionButton>().Select(b => b.Label.text));
            Assert.Equal(Sent("set_option", "ChooseOption", "'yes'"), ClickLog(C + "UIChooseOption/Content/Buttons/OptionButton#1"));
            Frames(1);
            Assert.Equal(0, Kids("Input/Center"));

            // Without ui_meta, the handler shows a fallback prompt and two default buttons, and
            // the first of them sends True.
            Py("i = ask('ChooseOption')");
            h = In<UIChooseOption>(C);
            Assert.Equal("UIChooseOption: Action missing ui_meta", h.Prompt.text);
            Assert.Equal(new[] { "确定", "结束" }, h.ButtonArea.GetComponentsInChildren<ChooseOptionButton>().Select(b => b.Label.text));
            Assert.Equal(Sent("set_option", "ChooseOption", "True"), ClickLog(C + "UIChooseOption/Content/Buttons/OptionButton#0"));
            // With timeout=1, the input finishes with None within 20 frames.
            Py("i = ask('ChooseOption', timeout=1)");
            Assert.Equal("[input] finished ChooseOption: None", Wait(20));
        }

        [Fact]
        public void J27_ChooseGirl_GridClickSetsChoice_FeedbackDisables_Timeout()
        {
            Live();
            Py("t = begin('ChooseGirl', chars=['Reimu', 'Marisa', 'Kokoro'])", "m = prompt(t)");
            var h = In<UIChooseGirl>(C);
            var girls = h.Grid.GetComponentsInChildren<GirlSelector>();
            // The portraits appear in the order the chars were given.
            Assert.Equal(new[] { "thb-portrait-reimu", "thb-portrait-marisa", "thb-portrait-kokoro" }, girls.Select(g => g.GetComponent<UISprite>().spriteName));
            Assert.Equal("请你选择一名角色", h.Prompt.text);
            Assert.Equal(Sent("set_choice", "ChooseGirl", "<CharChoice Kokoro>"), ClickLog(C + "UIChooseGirl/Grid/GirlSelector#2"));
            // Only the first click sends a choice, so clicking another girl afterwards logs
            // nothing.
            Assert.Equal("", ClickLog(C + "UIChooseGirl/Grid/GirlSelector#1"));
            Py("feedback(t, 'girl_chosen', (ME(), t.mapping[ME()][2]))");
            // The girl_chosen feedback disables only the chosen portrait, the one at index 2.
            Assert.Equal(new[] { true, true, false }, girls.Select(g => g.GetComponent<UIButton>().isEnabled));
            Py("m = prompt(t, timeout=1)");
            Assert.Equal("[input] finished ChooseGirl: None", Wait(20));
        }

        [Fact]
        public void J28_ChooseMyCardOrAPeersCard_ClickSetsCard_CancelFinishesWithout()
        {
            Live();
            Py("deal(ME(), 3)", "equip(P(3), C('HakkeroCard'))", "deal(P(3), 2)", "i = ask('ChooseIndividualCard')");
            // ChooseIndividualCard lists this player's hand in hand order, and clicking card #1
            // sends that card.
            Assert.Equal("thb-card-attack suit_spade cardnumA, thb-card-graze suit_heart cardnumRA, thb-card-heal suit_club cardnumA", Faces(Area(C + "UIChooseIndividualCard/Cards")));
            Assert.Equal(Sent("set_card", "ChooseIndividualCard", "<GrazeCard HA>"), ClickLog(C + "UIChooseIndividualCard/Cards/Card#1"));
            Py("i = ask('ChooseIndividualCard')");
            Assert.Equal("[input] finished ChooseIndividualCard: None", ClickLog("Operation/Buttons/Cancel"));

            Py("i = ask('ChoosePeerCard', target=P(3))");
            // ChoosePeerCard shows the target's hand and equipment as separate rows holding two
            // cards and one card. Clicking the card in the equipment row sends it.
            var rows = In<UIChoosePeerCard>(C).Rows.GetComponentsInChildren<CardRow>();
            Assert.Equal(new[] { "手牌区", "装备区" }, rows.Select(r => r.Label.text));
            Assert.Equal(new[] { 2, 1 }, rows.Select(r => r.CardArea.Sprites.Length));
            Assert.Equal(Sent("set_card", "ChoosePeerCard", "<HakkeroCard D2>"), ClickLog(C + "UIChoosePeerCard/Rows/CardRow#1/Cards/Card"));
            Py("i = ask('ChoosePeerCard', target=P(3))");
            Assert.Equal("[input] finished ChoosePeerCard: None", ClickLog("Operation/Buttons/Cancel"));
            Frames(1);
            Assert.Equal(0, Kids("Input/Center"));
        }

        [Fact]
        public void J29_Harvest_CardsOfTheTransaction_ClickSetsCard_FeedbackGrays()
        {
            Live();
            Py("t = begin('HarvestChoose')");
            var h = In<UIHarvestChoose>(C);
            var cards = h.Cards.GetComponentsInChildren<CardSprite>();
            // Substring(9) drops the "thb-card-" prefix, so "thb-card-attack" becomes "attack".
            Assert.Equal(new[] { "attack", "graze", "heal", "attack", "reject" }, cards.Select(c => c.GetComponent<UISprite>().spriteName.Substring(9)));
            Py("o = prompt(t, actor=P(1))");
            Assert.Equal("等待雾雨魔理沙选择卡牌", h.Prompt.text);
            // Once another player has picked and the harvest_choose feedback has arrived, that
            // card is grayed and the prompt turns to this player.
            Py("done(o, t.cards[0]); feedback(t, 'harvest_choose', t.cards[0])", "m = prompt(t)");
            Assert.Equal(new[] { true, false, false, false, false }, cards.Select(c => c.Gray));
            Assert.Equal("请你选择一张卡牌", h.Prompt.text);
            // Only the first click sends a card. After it the prompt waits for the other players.
            Assert.Equal(Sent("set_card", "HarvestChoose", "<GrazeCard HA>"), ClickLog(C + "UIHarvestChoose/Cards/Card#1"));
            Assert.Equal("", ClickLog(C + "UIHarvestChoose/Cards/Card#2"));
            Frames(1);
            Assert.Equal("等待其他玩家操作", h.Prompt.text);
            Py("end_transaction(t)");
            Assert.True(h == null);
        }

        [Fact]
        public void J30_TwoPilesByDrag_OneSuitEnablesConfirm_ResultInXOrder()
        {
            Live();
            // Confirm is enabled after the first card is dragged into WhatYouGot and disabled
            // after a second one is added. Dragging a card back to DeckTop enables it again.
            Py("i = ask('HopeMask', n=4)");
            const string H = "IdentityRoom/UI/Input/Center/UIKokoroHopeMask/";
            Assert.False(Enabled("Confirm"));
            Do("drag " + H + "DeckTop/Card#3 10 " + H + "WhatYouGot");
            Assert.True(Enabled("Confirm"));
            Do("drag " + H + "DeckTop/Card#0 -10 " + H + "WhatYouGot");
            Assert.False(Enabled("Confirm"));
            Do("drag " + H + "WhatYouGot/Card#0 400 " + H + "DeckTop");
            Assert.True(Enabled("Confirm"));
            Assert.Equal(Sent("set_result", "HopeMask", "[[<GrazeCard HA>, <HealCard CA>, <AttackCard DA>], [<AttackCard SA>]]"), ClickLog("Operation/Buttons/Confirm"));
            Py("i = ask('HopeMask', n=2)");
            Assert.Equal("[input] finished HopeMask: None", ClickLog("Operation/Buttons/Cancel"));

            Py("i = ask('Prophet', n=3)");
            const string P = "IdentityRoom/UI/Input/Center/UIRanProphet/";
            // A drag with no target pile keeps the card in DeckTop at its new x. Cancel on Prophet
            // still sends both piles as they are arranged.
            Do("drag " + P + "DeckTop/Card#0 300");
            Do("drag " + P + "DeckTop/Card#1 0 " + P + "DeckBottom");
            Assert.Equal(Sent("set_result", "Prophet", "[[<HealCard CA>, <AttackCard SA>], [<GrazeCard HA>]]"), ClickLog("Operation/Buttons/Cancel"));
            Frames(1);
            Assert.Equal(0, Kids("Input/Center"));
        }

        [Fact]
        public void J31_Dialog_PortraitNameTextVoice_ClickFinishes()
        {
            Live();
            // The |B ... |r markup is turned into [b] ... [/b] inside a black color tag. The voice
            // plays, and the portrait and name are those of this player's character.
            Py("i = ask('GalgameDialog', dialog=u'|B你好|r，世界', voice='thb-cv-card_heal')");
            var h = In<UIGalgameDialog>("Input/Dialog");
            Assert.True(h.Voice.isPlaying);
            Assert.Equal("thb-portrait-sakuya", h.Avatar.spriteName);
            Assert.Equal("十六夜咲夜", h.Name.text);
            Assert.Equal("[000000][b]你好[/b]，世界[-]", h.Dialog.text);
            // Clicking the dialog itself finishes the input with None.
            Assert.Equal("[input] finished GalgameDialog: None", ClickLog("Input/Dialog/UIGalgameDialog"));
            Frames(1);
            Assert.True(h == null);
        }

        [Fact]
        public void J32_CharacterSorter_PortraitsInOrder_DragReorders_ConfirmSendsOrder()
        {
            Live();
            Py("i = ask('SortCharacter', chars=['Reimu', 'Marisa', 'Sakuya'])");
            var h = In<UICharacterSorter>(C);
            // Substring(13) drops the "thb-portrait-" prefix from each sprite name.
            Assert.Equal(new[] { "reimu", "marisa", "sakuya" }, h.Sorter.GetComponentsInChildren<SorterGirlSelector>().Select(s => s.Portrait.spriteName.Substring(13)));
            // Dragging the first portrait 250 to the right moves it to the end. The result lists
            // the old indices in their new order: [1, 2, 0].
            Do("drag IdentityRoom/UI/" + C + "UICharacterSorter/Sorter/SorterGirlSelector#0 250");
            Assert.Equal(Sent("set_result", "SortCharacter", "[1, 2, 0]"), ClickLog("Operation/Buttons/Confirm"));
            // On timeout the sorter sends the unchanged order [0, 1] rather than finishing with
            // None.
            Py("i = ask('SortCharacter', chars=['Reimu', 'Marisa'], timeout=1)");
            Assert.Equal(Sent("set_result", "SortCharacter", "[0, 1]"), Wait(20));
        }
    }
}
