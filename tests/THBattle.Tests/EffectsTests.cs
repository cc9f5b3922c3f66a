// Tests of J21-J23, J33, J34: card display, game effects, pindian, operation zone, indicators.
using System.Linq;
using THBattle.Scene.Common;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Effects;
using THBattle.Scene.Game.InputHandler;
using THBattle.Scene.Game.OperationZone;
using UnityEngine;
using Xunit;
using static THBattle.Tests.GU;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    /// <summary>
    /// Shares the "host" collection, so these tests run one after another against the same running
    /// game.
    /// </summary>
    [Collection("host")]
    public class EffectsTests
    {
        /// <summary>
        /// Returns each sprite's local x, or its local y when y is true, in the area's sprite
        /// order. Values are rounded to one decimal, so that squeezed positions such as 509 / 6 =
        /// 84.83 compare as 84.8.
        /// </summary>
        static double[] Xs(CardArea a, bool y = false) { return a.Sprites.Select(s => System.Math.Round(y ? s.transform.localPosition.y : s.transform.localPosition.x, 1)).ToArray(); }

        [Fact]
        public void J21_CardSprites_AreaLayoutAndSqueeze_UpdateBySyncId_FadedDroppedCardsDestroyed()
        {
            Live();
            var hand = Area("Operation/Hand");
            Py("deal(ME(), 3)");
            Frames(6);
            Assert.Equal("thb-card-attack suit_spade cardnumA, thb-card-graze suit_heart cardnumRA, thb-card-heal suit_club cardnumA", Faces(hand));
            // Three cards sit 91 apart starting at 0. The third card is expected at depth -10.
            Assert.Equal(new[] { 0.0, 91, 182 }, Xs(hand));
            Assert.Equal(-10, System.Math.Round(hand.Sprites[2].transform.localPosition.z, 1));

            Py("deal(ME(), 4)");
            Frames(6);
            // Seven cards at 91 apart would span 6 × 91 = 546, which is wider than the expected
            // 509. The area therefore squeezes them: card i sits at i × 509 / 6, so card 1 is at
            // 84.8 and card 6 at 509.
            Assert.Equal(Enumerable.Range(0, 7).Select(i => System.Math.Round(i * 509 / 6.0, 1)), Xs(hand));

            var first = hand.Sprites[0];
            // Changing the card's suit, color and number in Python and calling live() updates the
            // existing sprite in place. The same object then shows the new face, with no frames
            // run in between.
            Py("c = ME().cards[0]; c.suit = 4; c.color = 5; c.number = 12; live()");
            Assert.Same(first, hand.Sprites[0]);
            Assert.Equal("thb-card-attack suit_diamond cardnumRQ", Face(first));

            var drop = Area("Dropped");
            Py("use(ME(), ME().cards[0], P(3))", "use(ME(), ME().cards[0], P(3))");
            Frames(6);
            // Unlike the hand, which starts at 0, the dropped area places its two cards at -91 and
            // 0.
            Assert.Equal(new[] { -91.0, 0 }, Xs(drop));
            Py("i = ask('ActionStageAction')");
            // Asking for the next action stage starts the Fade animation on the dropped cards.
            // Twelve frames later the faded sprites are destroyed and the area is empty.
            Assert.True(drop.Sprites[0].GetComponent<Animation>().IsPlaying("Fade"));
            Frames(12);
            Assert.Empty(drop.Sprites);
        }

        [Fact]
        public void J22_MigrationOpcodes_MoveSpritesBetweenAreasBySyncId()
        {
            Live();
            var hand = Area("Operation/Hand");
            var drop = Area("Dropped");
            Py("deal(ME(), 3)");  // CREATE in the deck area, MOVE to the hand
            var atk = hand.Sprites[0];
            var graze = hand.Sprites[1];
            Py("use(ME(), ME().cards[0], P(3))");  // GET the hand's sprite, MOVE it to the dropped area
            // The very same sprite object moves from the hand to the dropped area, and it is not
            // grayed by being used.
            Assert.Same(atk, drop.Sprites.Single());
            Assert.False(atk.Gray);
            Py("discard(ME(), ME().cards[0])");  // GRAY
            Assert.Same(graze, drop.Sprites[1]);
            Assert.True(graze.Gray);
            // Graying also tints the card's suit sprite, whose red channel is expected at 0.66.
            Assert.Equal(0.66f, graze.SuitSprite.color.r);
            Py("migrate(C('GrazeCard', G().droppedcards), ME().cards)");  // GET from the dropped area, UNGRAY
            // Taking the card back from the dropped area reuses the grayed sprite. It is appended
            // at the end of the hand and its gray state is cleared.
            Assert.Same(graze, hand.Sprites.Last());
            Assert.False(graze.Gray);
            Py("migrate(ME().cards[0], ME().showncards)");  // SHOW
            Assert.True(hand.Sprites[0].Shown);
            Py("migrate(ME().showncards[0], ME().cards)");  // UNSHOW
            Assert.False(hand.Sprites[0].Shown);

            // A card moved to P(3) lands in Seat(1)'s portrait area, the same seat the Shake test
            // below expects for P(3). There it fades, and after 12 frames it is gone, leaving a
            // single card in the hand.
            var port = Seat(1).PortraitCardArea;
            Py("migrate(ME().cards[0], P(3).cards)");  // to another player's portrait (AREA_PORT), FADE
            Assert.True(port.Sprites.Single().GetComponent<Animation>().IsPlaying("Fade"));
            Assert.Single(hand.Sprites);
            Frames(12);
            Assert.Empty(port.Sprites);
            Py("fatetell(P(3))");  // FATETELL
            // A fatetell adds its card at the end of the dropped area with the Fatetell animation
            // running.
            Assert.True(drop.Sprites.Last().GetComponent<Animation>().IsPlaying("Fatetell"));
        }

        [Fact]
        public void J22_ActionEffects_DanmakuSoundsRayShakeHurtTurnFatetellRoll()
        {
            Live();
            // The history list is read again after each Py call, so the lines that calls add are
            // expected to show up in it.
            var game = Danmaku.GetHistory("game");
            Py("deal(ME(), 1)", "use(ME(), ME().cards[0], P(3))");
            Assert.Contains("[b][ff0000]>> [-][/b][208020]【十六夜咲夜】[-]对[208020]【魂魄妖梦】[-]使用了[0000ff]♠A 弹幕[-]。", game);
            // The card's voice clip plays on Seat(0)'s sound queue, the seat of the player who
            // used it.
            Assert.Contains(Seat(0).SEQueue.Players, p => p.isPlaying && p.clip.name == "thb-cv-card_attack");
            var ray = R("Seats/Ray").GetComponent<TweenWidth>();
            var d = Seat(1).transform.parent.localPosition - Seat(0).transform.parent.localPosition;
            // The ray tweens its width to the distance between the two seats' parents in the x-y
            // plane, cut to a whole number by the int cast. After 40 frames the ray object is
            // destroyed.
            Assert.Equal((int)System.Math.Sqrt(d.x * d.x + d.y * d.y), ray.to);
            Assert.True(Seat(1).GetComponent<Animation>().IsPlaying("Shake"));
            Frames(40);
            Assert.True(ray == null);

            Py("damage(P(1), P(3))");
            Assert.True(Seat(1).GetComponent<Animation>().IsPlaying("Hurt"));
            Assert.Contains(Seat(1).SEQueue.Players, p => p.isPlaying && p.clip.name == "thb-cv-damage");
            Assert.Contains("[b][ff0000]>> [-][/b][208020]【魂魄妖梦】[-]受到了[ff0000]1[-]点伤害。", game);

            Py("effect('Say', ui_meta=Obj(effect_string=lambda a: ['one', 'two']))", "turn(P(4))", "fatetell(P(3))", "roll(P(1))");
            // The Say effect writes one line for each string its effect_string returns, and these
            // are followed by a separator. The three lines are taken from six lines before the end
            // because three more lines follow them: the fatetell line is second to last and the
            // roll line is last.
            Assert.Equal(new[] { "[b][ff0000]>> [-][/b]one", "[b][ff0000]>> [-][/b]two", "--------------------" }, game.Skip(game.Count - 6).Take(3));
            // After turn(P(4)), only seat 2 is expected to show the current turn.
            Assert.Equal(new[] { false, false, true, false, false }, Enumerable.Range(0, 5).Select(i => Seat(i).CurrentTurn));
            Assert.StartsWith("[208020]【魂魄妖梦】[-]进行了一次判定，判定结果为", game[game.Count - 2]);
            Assert.Equal("Roll：[ff0000]" + PyOut("P(1).account.username") + "[-]点数最大", game.Last());
        }

        [Fact]
        public void J22_InputMarks_Reseat_ShowCards_GameLiveHand()
        {
            Live();
            // A prompt with actor P(1) and a timeout marks Seat(4) as in action and shows its
            // progress bar. done(o) clears both.
            Py("o = prompt(begin('X', [P(1)]), 'option', actor=P(1), timeout=9)");
            Assert.True(Seat(4).InAction);
            Assert.True(Seat(4).ProgressBar.gameObject.activeSelf);
            Py("done(o)");
            Assert.False(Seat(4).InAction || Seat(4).ProgressBar.gameObject.activeSelf);

            Py("deal(ME(), 2)", "showcards(ME())");
            // The ShowCards panel titles the shown cards with the player's name, holds both dealt
            // cards, and destroys itself within 60 frames.
            var sc = In<ShowCards>("Effects");
            Assert.Equal("十六夜咲夜展示的牌", sc.Title.text);
            Assert.Equal(2, sc.Cards.transform.childCount);
            Frames(60);
            Assert.True(sc == null);

            var names = PyOut("' '.join(p.account.username for p in G().players)").Split(' ');
            Py("reseat()");  // reversed: seats from me are players 2, 1, 0, 4, 3 of the old order
            Assert.Equal(new[] { 2, 1, 0, 4, 3 }.Select(i => names[i]), Enumerable.Range(0, 5).Select(i => Seat(i).Player.Account.Username));
            Frames(35);
            // After 35 frames of the reseat movement, seat 1 is expected within 0.01 of the local
            // position (0, 0, -1).
            Assert.True(Vector3.Distance(new Vector3(0, 0, -1), Seat(1).transform.localPosition) < 0.01f);

            // Moving a deck card into the hand in Python and calling live() adds a third hand
            // sprite, without running any frames.
            Py("ME().cards.append(G().deck.cards.pop(0)); live()");
            Assert.Equal(3, Area("Operation/Hand").Sprites.Length);
        }

        [Fact]
        public void J23_Pindian_NamesChosenRevealedLoserGrayed_ClosesAfter2s()
        {
            Live();
            // Running the pindian with stages='before' opens the panel with both names filled in.
            // Both card slots stay hidden until each side has chosen a card.
            Py("deal(ME(), 2)", "deal(P(3), 2)", "a = effect(actions.Pindian(ME(), P(3), source_card=ME().cards[0], target_card=P(3).cards[0]), stages='before')");
            var p = In<PindianEffect>("Effects");
            Assert.Equal("十六夜咲夜", p.SourceName.text);
            Assert.Equal("魂魄妖梦", p.TargetName.text);
            Assert.False(p.SourceCard.gameObject.activeSelf || p.TargetCard.gameObject.activeSelf);
            Py("gemit('pindian_card_chosen', (ME(), a.source_card))");
            // Choosing a card shows only that side's slot, with the chosen card's face.
            Assert.True(p.SourceCard.gameObject.activeSelf);
            Assert.False(p.TargetCard.gameObject.activeSelf);
            Assert.Equal("thb-card-attack suit_spade cardnumA", Face(p.SourceCard));
            // After the reveal, the action is marked as not succeeded and the 'after' stage runs.
            // This grays the source card and leaves the target card colored.
            Py("gemit('pindian_card_chosen', (P(3), a.target_card)); gemit('pindian_card_revealed', a); a.succeeded = False; effect(a, stages='after')");
            Assert.Equal("thb-card-heal suit_club cardnumA", Face(p.TargetCard));
            Assert.True(p.SourceCard.Gray);
            Assert.False(p.TargetCard.Gray);
            // The panel destroys itself within 40 frames.
            Frames(40);
            Assert.True(p == null);
        }

        [Fact]
        public void J33_OperationZone_SkillsHandSelectionParamsUiButtonsSwitcher()
        {
            Live();
            // The buttons are looked up again on every call because switching character replaces
            // them.
            System.Func<SkillButton[]> active = () => R("Operation/Skills/Active").GetComponentsInChildren<SkillButton>();
            Assert.Equal("月时计 skill-disabled", string.Join(",", active().Select(b => b.Label.text + " " + b.Background.spriteName)));
            Py("switch_character(ME(), 'Reimu')");
            Assert.Equal("梦想封印", active().Single().Label.text);
            Assert.Equal("飞行", In<SkillButton>("Operation/Skills/Passive").Label.text);

            // As Mamizou, with three cards in hand and an equipped card, the action stage enables
            // the skill button. DontCare stays hidden and Cancel stays enabled.
            Py("switch_character(ME(), 'Mamizou')", "deal(ME(), 3)", "equip(ME(), C('HakkeroCard'))", "i = ask('ActionStageAction')");
            Assert.Equal("变化 skill-enabled", string.Join(",", active().Select(b => b.Label.text + " " + b.Background.spriteName)));
            Assert.False(R("Operation/Buttons/DontCare").activeSelf);
            Assert.True(Enabled("Cancel"));
            var hand = Area("Operation/Hand");
            // A click raises the first card to y 20 within 7 frames, and a second click lowers it
            // back to 0.
            Click("Operation/Hand/Card#0");
            Frames(7);
            Assert.Equal(new[] { 20.0, 0, 0 }, Xs(hand, true));
            Click("Operation/Hand/Card#0");
            Frames(7);
            Assert.Equal(0, Xs(hand, true)[0]);

            Click("Operation/Skills/Active/SkillButton");
            Frames(1);
            // Pressing the skill makes the equipped card the last sprite in the hand, where it can
            // be selected like the others.
            Assert.True(hand.Sprites.Last().IsEquip);
            var m = In<MorphingCardSelection>("Input/ParamsUIPanel");
            Click("Operation/Hand/Card#0");
            Click("Operation/Hand/Card#1");
            Frames(1);
            // With two cards selected, the morphing grid offers eight choices.
            Assert.Equal(8, m.Grid.transform.childCount);
            Click("Input/ParamsUIPanel/MorphingCardSelection/Grid/MorphCard#0");
            Click("Operation/Hand/Card#1");
            Frames(1);
            // Deselecting a hand card after a morph was picked resets the mamizou_morphing
            // parameter to null, so the morph has to be picked again.
            Assert.Null(Object.FindObjectOfType<THBattle.Scene.Game.GameUI>().GetActionParams()["mamizou_morphing"]);
            Click("Operation/Hand/Card#1");
            Frames(1);
            Click("Input/ParamsUIPanel/MorphingCardSelection/Grid/MorphCard#0");
            Click("Seats/1/CharacterCard/Selector");
            Assert.True(Enabled("Confirm"));
            // Sent builds the expected log line of the set_result call, and ClickLog returns what
            // the click logged. The last element is the parameter dictionary that carries the
            // chosen morph.
            Assert.Equal(Sent("set_result", "ActionStageAction", "[[<Morphing>], [<AttackCard SA>, <GrazeCard HA>], [<Youmu " + PyOut("P(3).account.username") + ">], {'mamizou_morphing': 'AttackCard'}]"), ClickLog("Operation/Buttons/Confirm"));
            Frames(2);
            Assert.True(m == null);
            // Once the result is sent, the selection panel is destroyed and both Confirm and
            // Cancel are disabled.
            Assert.False(Enabled("Confirm") || Enabled("Cancel"));

            // Each press of the switcher toggles between the hand area and the equips area.
            Click("Operation/Switcher");
            Assert.False(On("Operation/Hand"));
            Assert.True(On("Operation/Equips"));
            Click("Operation/Switcher");
            Assert.True(On("Operation/Hand"));
        }

        [Fact]
        public void J34_DeckCountAndFaithMarkers()
        {
            Live();
            Py("deal(ME(), 2)");
            // The label shows the same number as the length of the Python deck after dealing.
            Assert.Equal(PyOut("len(G().deck.cards)"), Lbl("Deck/Count"));
            Live("Faith");
            var f = R("Faith").GetComponent<THBattle.Scene.Game.FaithRemainingIndicator>();
            // In Faith mode both sides start with three active markers. After the two character
            // switches, Hakurei still shows 3 and Moriya shows 1.
            Assert.Equal(new[] { 3, 3 }, new[] { f.Hakurei.Count(g => g.activeSelf), f.Moriya.Count(g => g.activeSelf) });
            Py("switch_character(P(1), 'Kokoro')", "switch_character(P(3), 'Ran')");
            Assert.Equal(new[] { 3, 1 }, new[] { f.Hakurei.Count(g => g.activeSelf), f.Moriya.Count(g => g.activeSelf) });
        }
    }
}
