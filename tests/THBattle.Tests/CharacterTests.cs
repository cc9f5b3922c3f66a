// Tests of J18-J20: character card, identity button, tooltips and the shown-cards panel.
using System.Linq;
using THBattle.Scene.Common.Helpers;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Character;
using Xunit;
using static THBattle.Tests.GU;
using static THBattle.Tests.U;

namespace THBattle.Tests
{
    /// <summary>
    /// The xUnit collection "host" makes these tests run one at a time, not in parallel with the
    /// other test classes placed in that collection.
    /// </summary>
    [Collection("host")]
    public class CharacterTests
    {
        /// <summary>
        /// Joins the identity sprite name and the label text with a space, for example
        /// "identity-hidden ？", so one assert checks both.
        /// </summary>
        static string Id(CharacterCard c) { return c.Identity.Sprite.spriteName + " " + c.Identity.IdentityLabel.text; }

        [Fact]
        public void J18_CharacterCard_LifeEquipsTagsDistancesCardsDeadHighlightCountDown()
        {
            Live();
            var me = Seat(0);
            Assert.Equal("thb-portrait-sakuya", me.AvatarSprite.spriteName);
            Assert.Equal("-1", Seat(4).Distances.Offensive.text);

            // highlight: current turn green, my input yellow with its count-down, disabled dark, selected red over green
            Py("deal(ME(), 3)", "turn(P(3))", "i = ask('ActionStageAction')");
            // P(3) holds the turn and is drawn at seat 1, so seat 1 is green, while the pending
            // ask for ME() makes seat 0 yellow.
            Assert.Equal("squareshadow-green", Seat(1).Background.spriteName);
            Assert.Equal("squareshadow-yellow", me.Background.spriteName);
            Assert.True(me.ProgressBar.gameObject.activeSelf);
            Click("Operation/Hand/Card#0");
            // Picking the first hand card darkens seat 0 but not seat 1, whose selector is clicked
            // next.
            Assert.True(me.Dark.activeSelf);
            Assert.False(Seat(1).Dark.activeSelf);
            Click("Seats/1/CharacterCard/Selector");
            Assert.True(Seat(1).Selected);
            Assert.Equal("squareshadow-red", Seat(1).Background.spriteName);
            Click("Operation/Buttons/Cancel");
            Frames(2);
            Assert.Equal("squareshadow-green", Seat(1).Background.spriteName);
            Assert.Equal("squareshadow-gray", me.Background.spriteName);
            Assert.False(me.Dark.activeSelf || me.ProgressBar.gameObject.activeSelf || Seat(1).Selector.activeSelf);

            Py("equip(ME(), C('HakkeroCard'))", "equip(ME(), C('GreenUFOCard'))", "damage(P(1), ME(), 2)",
               "tag(ME(), 'thb-tag-flag'); tag(ME(), 'thb-tag-x')", "migrate(ME().cards[0], ME().showncards); effect('Nothing')");
            // Passing true includes inactive sprites, which is how the fifth, hidden life sprite
            // can be checked.
            var hp = me.HealthBar.Discrete.GetComponentsInChildren<UISprite>(true);
            // After damage 2 the first four sprites read red, red, white, white, and the fourth is
            // at alpha 0.5. Later, a heal of 3 reaches 5/8, which shows that life was 2 here.
            Assert.Equal("taichi-red taichi-red taichi-white taichi-white", string.Join(" ", hp.Take(4).Select(s => s.spriteName)));
            Assert.Equal(0.5f, hp[3].color.a);
            Assert.False(hp[4].gameObject.activeSelf);
            // Each equip label holds the card's suit and number in bold, then its name, inside
            // black colour markup.
            Assert.Equal("[000000][b]♦2[/b] 八卦炉", me.Equips.Weapon.text);
            Assert.Equal("[000000][b]♦4[/b] 绿色UFO", me.Equips.DefensiveUfo.text);
            Assert.False(me.Equips.Shield.gameObject.activeSelf || me.Equips.OffensiveUfo.gameObject.activeSelf);
            // With Hakkero and the green UFO equipped, the range label reads 4 and the defensive
            // one reads +1. With no offensive UFO, the offensive label is hidden.
            Assert.Equal("4", me.Distances.WeaponRange.text);
            Assert.Equal("+1", me.Distances.Defensive.text);
            Assert.False(me.Distances.Offensive.gameObject.activeSelf);
            // The first tag animates frames named from namePrefix at 10 fps. The second is a still
            // sprite with its animation off. The third slot is inactive.
            var tags = me.Tags.GetComponentsInChildren<UISpriteAnimation>(true);
            Assert.True(tags[0].enabled);
            Assert.Equal("thb-tag-flag", tags[0].namePrefix);
            Assert.Equal(10, tags[0].framesPerSecond);
            Assert.False(tags[1].enabled);
            Assert.Equal("thb-tag-x", tags[1].GetComponent<UISprite>().spriteName);
            Assert.False(tags[2].gameObject.activeSelf);
            // After one of the three dealt cards moved to showncards, the yellow count reads 1 and
            // the total stays 3.
            Assert.Equal("[ffff00]1[-]/3", me.NumCards.text);

            // With maxlife 8 the per-point sprites are hidden in favour of the number label: life
            // 2 plus a heal of 3 gives 5/8.
            Py("ME().maxlife = 8; heal(ME(), 3)");
            Assert.False(me.HealthBar.Discrete.gameObject.activeSelf);
            Assert.Equal("5/8", me.HealthBar.HpLabel.text);
            Assert.False(me.MissSprite.activeSelf);
            Py("die(ME())");
            Assert.True(me.MissSprite.activeSelf);
        }

        [Fact]
        public void J19_IdentityButton_DefinitionsCycleByClick_RevealPins_AutoHide()
        {
            Live();
            Py("effect('Nothing')");
            // The own seat and the boss show their identities from the start; the other seats
            // start hidden.
            Assert.Equal("identity-accomplice 忠臣", Id(Seat(0)));
            Assert.Equal("identity-boss 主公", Id(Seat(3)));
            var c = Seat(1);
            Assert.Equal("identity-hidden ？", Id(c));
            // Each click on a hidden identity steps to the next guess: hidden, attacker,
            // accomplice. Three more clicks bring it back to hidden, so the cycle has five
            // entries.
            Click("Seats/1/CharacterCard/Identity");
            Assert.Equal("identity-attacker 反贼", Id(c));
            Click("Seats/1/CharacterCard/Identity");
            Assert.Equal("identity-accomplice 忠臣", Id(c));
            for (int i = 0; i < 3; i++)
                Click("Seats/1/CharacterCard/Identity");
            Assert.Equal("identity-hidden ？", Id(c));
            // Sixty frames later, the identity sprite of seat 1, which was clicked, has faded
            // below 0.01 alpha, while seat 2, never clicked, keeps full alpha.
            Frames(60);
            Assert.True(c.Identity.Sprite.alpha < 0.01f);
            Assert.Equal(1f, Seat(2).Identity.Sprite.alpha);

            // P(4) is drawn at seat 2, just as P(3) is at seat 1. Once revealed, the identity is
            // pinned and a click no longer cycles it.
            Py("reveal_identity(P(4))");
            Assert.Equal("identity-curtain 内奸", Id(Seat(2)));
            Click("Seats/2/CharacterCard/Identity");
            Assert.Equal("identity-curtain 内奸", Id(Seat(2)));
        }

        [Fact]
        public void J20_CardAndCharacterTooltips_ShownCardsPanelRows()
        {
            Live();
            // The Hakkero and the graze given to P(3) fill the shown-cards panel that seat 1 opens
            // at the end of the test.
            Py("deal(ME(), 1)", "equip(P(3), C('HakkeroCard'))", "migrate(C('GrazeCard'), P(3).showncards); effect('Nothing')");
            var hand = Lvl + "/UI/Operation/Hand/Card";
            // Tooltips are driven by calling OnTooltip with true or false on the object. False
            // must leave Input/Tooltip empty.
            Do("call " + hand + " OnTooltip true");
            var ct = In<CardTooltip>("Input/Tooltip");
            Assert.Equal("thb-card-attack", ct.CardSprite.GetComponent<UISprite>().spriteName);
            Assert.Equal("[000000]出牌阶段对一名其他角色使用，对其造成1点伤害。[-]", ct.Description.text);
            Do("call " + hand + " OnTooltip false");
            Assert.Equal(0, Kids("Input/Tooltip"));

            // Seat 1 gives a CharacterTooltip with portrait and skill text, while seat 3 gives a
            // CharacterFigure with the full figure texture.
            Do("call " + Lvl + "/UI/Seats/1/CharacterCard OnTooltip true");
            var t = In<CharacterTooltip>("Input/Tooltip");
            Assert.Equal("thb-portrait-youmu", t.Portrait.spriteName);
            Assert.Equal("[000000][b]魂魄妖梦[/b] 体力：4\n二刀流：你的攻击范围为2。[-]", t.Description.text);
            Do("call " + Lvl + "/UI/Seats/1/CharacterCard OnTooltip false");
            Do("call " + Lvl + "/UI/Seats/3/CharacterCard OnTooltip true");
            var f = In<CharacterFigure>("Input/Tooltip");
            Assert.StartsWith("[000000][b]博丽灵梦[/b]", f.Description.text);
            Assert.Equal("thb-figure-reimu", f.Texture.mainTexture.name);
            // Seat 1's tooltip was turned off before seat 3's was turned on, so only the figure
            // remains.
            Assert.Equal(1, Kids("Input/Tooltip"));

            // Clicking the card count opens the panel with two rows, equips first and then shown
            // cards, each holding one card.
            Click("Seats/1/CharacterCard/Content/NumCards");
            var rows = R("ShownCardsPanel").GetComponentsInChildren<THBattle.Scene.Game.InputHandler.CardRow>();
            Assert.Equal(new[] { "装备区", "明牌区" }, rows.Select(r => r.Label.text));
            Assert.Equal(new[] { "thb-card-hakkero", "thb-card-graze" }, rows.Select(r => r.CardArea.Sprites.Single().GetComponent<UISprite>().spriteName));
            // ClickToDestroy is pointed at an object that was already destroyed a frame earlier,
            // and a click must still close the panel.
            var gone = new UnityEngine.GameObject("j20");
            UnityEngine.Object.Destroy(gone);
            Frames(1);
            R("ShownCardsPanel").GetComponent<ClickToDestroy>().Target = gone;
            Click("ShownCardsPanel");
            Assert.Empty(R("").GetComponentsInChildren<ShownCardsPanel>());
        }
    }
}
