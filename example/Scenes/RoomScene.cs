// Example host: the game room scene "<Mode>Room" built in code from the project's game components.
using System;
using System.Linq;
using THBattle;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Common;
using THBattle.Scene.Game;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Character;
using THBattle.Scene.Game.InputHandler;
using THBattle.Scene.Game.OperationZone;
using static Example.GamePrefabs;

namespace Example
{
    /// <summary>
    /// Builds a game room scene for a given mode and seat count, creating the project's game
    /// components and assigning their cross-references so GameUI, GameInput and GameEffects can
    /// reach the areas, prefabs and buttons.
    /// </summary>
    public static class RoomScene
    {
        /// <summary>Transaction name (InputTransaction.name of the Python stand-in) -> handler class.</summary>
        public static readonly string[][] InputHandlers = {
            new[] { "ActionStageAction", "UIDoActionStage" },
            new[] { "AskForCard", "UIDoPassiveAction" },
            new[] { "AskForRejectAction", "UIDoRejectCardResponse" },
            new[] { "ChooseOption", "UIChooseOption" },
            new[] { "ChooseGirl", "UIChooseGirl" },
            new[] { "ChooseIndividualCard", "UIChooseIndividualCard" },
            new[] { "ChoosePeerCard", "UIChoosePeerCard" },
            new[] { "HarvestChoose", "UIHarvestChoose" },
            new[] { "HopeMask", "UIKokoroHopeMask" },
            new[] { "Prophet", "UIRanProphet" },
            new[] { "GalgameDialog", "UIGalgameDialog" },
            new[] { "SortCharacter", "UICharacterSorter" },
        };

        /// <summary>
        /// mode both names the scene and decides whether the Faith indicators are added; seats sets
        /// how many positioners and character cards are built.
        /// </summary>
        public static void Build(string mode, int seats)
        {
            var root = CommonUi.CreateUiRoot(mode + "Room");
            // AddCommon returns the danmaku reference that GameEffects receives further down.
            var danmaku = CommonUi.AddCommon(root);

            var ui = Node(root, "UI");
            ui.AddComponent<UIPanel>();

            // Created before GameSceneLogics, so on client_game_finished the panel shows first and
            // GameSceneLogics then keeps the game for the next room scene's start.
            var results = Node(ui, "Results");
            results.AddComponent<CoreEventWatcher>();
            // The result panel instances are parented under the Results node, next to the watcher
            // that forwards core events to ShowResultPanel.
            var srp = results.AddComponent<ShowResultPanel>();
            srp.Parent = results;
            srp.ResultPanelPrefab = ResultPanelPrefab;

            var logic = Node(root, "Logic");
            logic.AddComponent<GameSceneLogics>();
            logic.AddComponent<GameArea>();

            var meta = ui.AddComponent<UiMeta>();
            meta.AnimatedTags = new[] { "thb-tag-flag,100" };
            // gameUi is the shared hub; its positioners, hand area, skill selector and buttons are
            // filled in as those parts are built below.
            var gameUi = ui.AddComponent<GameUI>();
            ui.AddComponent<GameUIEventSink>();

            // seats: one positioner per seat, first child the character card
            var seatsGo = Widget(ui, "Seats", 1000, 600).gameObject;
            gameUi.GcpPositioners = new Transform[seats];
            for (int i = 0; i < seats; i++) {
                // Seats are spread evenly around an ellipse starting at -90 degrees; 360.0 keeps
                // the division in floating point. With seats = 4: i=0 gives (0,-230), i=1 gives
                // (450,0), i=2 gives (0,230), i=3 gives (-450,0).
                var a = (-90 + 360.0 * i / seats) * Math.PI / 180;
                var pos = Node(seatsGo, i.ToString()).At((float)(450 * Math.Cos(a)), (float)(230 * Math.Sin(a)));
                // Positioner index matches seat index, and with seats = 0 the array stays empty
                // and no cards are built.
                gameUi.GcpPositioners[i] = pos.transform;
                Seat(pos, meta);
            }

            // operation zone
            var op = Widget(ui, "Operation", 900, 200).gameObject.At(0, -300);
            var hand = Area(op, "Hand", 600, 125, CardPrefab);
            // The hand area also gets a GameUIEventSink and is handed to gameUi at the end of this
            // block.
            var hca = hand.gameObject.AddComponent<HandCardArea>();
            hca.GameUi = gameUi;
            hand.gameObject.AddComponent<GameUIEventSink>();
            var myEquips = Widget(op, "Equips", 600, 125, false).gameObject;
            // The switcher holds both the hand area and the equips widget, which share the same
            // 600x125 size in the operation zone.
            var sw = Button(op, "Switcher", "装备").gameObject.At(-340, 0).AddComponent<CardAreaSwitcher>();
            sw.Hand = hand.gameObject;
            sw.Equips = myEquips;

            var skillsGo = Widget(op, "Skills", 130, 160).gameObject.At(380, 0);
            skillsGo.AddComponent<GameUIEventSink>();
            // SkillSelector is split into a 130x100 active area and a 130x60 passive area; its
            // GameInput is set later, once that exists.
            var ss = skillsGo.AddComponent<SkillSelector>();
            ss.Active = Widget(skillsGo, "Active", 130, 100);
            ss.Passive = Widget(skillsGo, "Passive", 130, 60);
            ss.GameUi = gameUi;
            ss.SkillButtonPrefab = SkillButtonPrefab;

            var btns = Node(op, "Buttons").At(0, 100);
            var cb = btns.AddComponent<CommonButtons>();
            cb.Confirm = Button(btns, "Confirm", "确定");
            cb.Cancel = Button(btns, "Cancel", "取消");
            cb.DontCare = Button(btns, "DontCare", "不再询问");
            // Confirm, Cancel and DontCare sit at x 0, 110 and 220 relative to the Buttons node.
            cb.Cancel.gameObject.At(110, 0);
            cb.DontCare.gameObject.At(220, 0);

            gameUi.HandCardArea = hca;
            gameUi.SkillSelector = ss;
            gameUi.CommonButtons = cb;

            // deck, dropped cards, effects
            var deck = Area(ui, "Deck", 91, 125, CardPrefab);
            deck.gameObject.At(-450, 250);
            var count = Label(deck.gameObject, "Count", "");
            // The count label starts empty and is held by DeckIndicator.
            count.gameObject.AddComponent<DeckIndicator>().Label = count;
            var dropped = Area(ui, "Dropped", 500, 125, CardPrefab, true);

            var fx = Widget(ui, "Effects", 1000, 600).gameObject;
            // GameEffects receives the deck, dropped and hand areas plus every effect prefab, and
            // uses the Effects widget as its panel.
            var ge = fx.AddComponent<GameEffects>();
            ge.DroppedArea = dropped;
            ge.DeckArea = deck;
            ge.HandCardArea = hand;
            ge.GameUi = gameUi;
            ge.Danmaku = danmaku;
            ge.CardPrefab = CardPrefab;
            ge.Panel = fx;
            ge.ShowCardPrefab = ShowCardsPrefab;
            ge.PindianEffectPrefab = PindianEffectPrefab;
            ge.RayPrefab = RayPrefab;

            // Only the Faith mode gets this indicator: four Hakurei sprites at x 0, 20, 40, 60 and
            // four Moriya sprites at the same x, 20 units lower.
            if (mode == "Faith") {
                var fgo = Node(ui, "Faith").At(450, 250);
                var fri = fgo.AddComponent<FaithRemainingIndicator>();
                fri.Hakurei = Enumerable.Range(0, 4).Select(i => Sprite(fgo, "Hakurei" + i, "faith-hakurei").gameObject.At(i * 20, 0)).ToArray();
                fri.Moriya = Enumerable.Range(0, 4).Select(i => Sprite(fgo, "Moriya" + i, "faith-moriya").gameObject.At(i * 20, -20)).ToArray();
            }

            // input: handler positions and prefabs
            var inputGo = Node(ui, "Input");
            // The watcher shares the object with GameInput so forwarded core events reach it.
            inputGo.AddComponent<CoreEventWatcher>();
            var gi = inputGo.AddComponent<GameInput>();
            gi.Meta = meta;
            gi.GameUi = gameUi;
            // SkillSelector and GameInput reference each other, so the selector's link is set only
            // after GameInput is created.
            ss.GameInput = gi;
            // One 1000x600 widget is made per name in HandlerPositions plus Tooltip and
            // ParamsUIPanel, keeping that order.
            gi.InputHandlerPositions = HandlerPositions.Concat(new[] { "Tooltip", "ParamsUIPanel" })
                .Select(n => new GameInput.GameObjectItem { Name = n, GameObject = Widget(inputGo, n, 1000, 600).gameObject })
                .ToArray();
            // InputHandler is called once per pair of InputHandlers, and the results go to UiMeta
            // keyed by transaction name.
            meta.InputHandlerUIs = InputHandlers
                .Select(p => new UiMeta.PrefabItem { Name = p[0], Prefab = InputHandler(p[1]) }).ToArray();
            meta.ParamsUIs = new[] { new UiMeta.PrefabItem { Name = "MorphingCardSelection", Prefab = MorphingPrefab } };

            // room commands (the inspector-wired buttons of a room)
            var room = Node(ui, "Room").At(400, -250);
            // Each button runs its WarpGate call when clicked, not while the scene is being built.
            Button(room, "Ready", "准备", () => Accio.WarpGate.GetReady());
            // The room buttons stack downward at y 0, -45 and -90.
            Button(room, "CancelReady", "取消准备", () => Accio.WarpGate.CancelReady()).gameObject.At(0, -45);
            Button(room, "Exit", "退出房间", () => Accio.WarpGate.ExitGame()).gameObject.At(0, -90);
        }

        /// <summary>
        /// Builds one seat's character card under its positioner and fills every CharacterCard
        /// field with the widgets made for it; the tags component receives meta.
        /// </summary>
        static void Seat(GameObject pos, UiMeta meta)
        {
            var go = Node(pos, "CharacterCard");
            go.AddComponent<UISprite>().Size(150, 200).spriteName = "character-frame";
            go.AddComponent<Animation>();
            var cc = go.AddComponent<CharacterCard>();
            TooltipIgniter(go).CharacterCard = cc;
            cc.Background = Sprite(go, "Background", "squareshadow-gray").Size(160, 210);
            cc.PlayerName = Label(go, "Name").At(0, 110);
            cc.FleedIndicator = Sprite(go, "Fleed", "fleed", false).gameObject;
            cc.DroppedIndicator = Sprite(go, "Dropped", "dropped", false).gameObject;

            var c = Node(go, "Content");
            cc.CharacterContent = c;
            cc.AvatarSprite = Sprite(c, "Avatar").Size(140, 180);
            cc.MissSprite = Sprite(c, "Dead", "dead", false).gameObject;
            cc.NumCards = Label(c, "NumCards", "0").At(60, -85);
            var sci = cc.NumCards.gameObject.AddComponent<ShownCardsPanelIgniter>();
            sci.CharacterCard = cc;
            sci.ShownCardsPanelPrefab = ShownCardsPanelPrefab;

            // The health bar has two forms: five 14x14 discrete sprites in a grid, and a Numbered
            // node holding the Hp label.
            var hb = Node(c, "HealthBar").At(-60, -85).AddComponent<HealthBar>();
            hb.Discrete = Grid(hb.gameObject, "Discrete", 14, 14);
            for (int i = 0; i < 5; i++)
                Sprite(hb.Discrete.gameObject, i.ToString(), "taichi-white").Size(14, 14);
            hb.Numbered = Node(hb.gameObject, "Numbered", false);
            hb.HpLabel = Label(hb.Numbered, "Hp");
            cc.HealthBar = hb;

            var eq = Node(c, "Equips").At(0, -40).AddComponent<Equips>();
            // Labels are created in slot order at y 0, -16 down to -80, so the indexes used below
            // must match this array's order.
            var slots = new[] { "Weapon", "Shield", "Accessory", "OffensiveUfo", "DefensiveUfo", "Special" };
            var labels = slots.Select((n, i) => Label(eq.gameObject, n, "", false).gameObject.At(0, -i * 16).GetComponent<UILabel>()).ToArray();
            eq.Weapon = labels[0];
            eq.Shield = labels[1];
            eq.Accessory = labels[2];
            eq.OffensiveUfo = labels[3];
            eq.DefensiveUfo = labels[4];
            eq.Special = labels[5];
            cc.Equips = eq;

            var tags = Widget(c, "Tags", 140, 24).gameObject.At(0, 60).AddComponent<Tags>();
            tags.Meta = meta;
            cc.Tags = tags;
            // Four tag sprites sit at x -40, -14, 12 and 38, each with a UISpriteAnimation that
            // starts disabled.
            for (int i = 0; i < 4; i++)
                Sprite(tags.gameObject, i.ToString(), null, false).gameObject.At(i * 26 - 40, 0)
                    .AddComponent<UISpriteAnimation>().enabled = false;

            var d = Node(c, "Distances").At(60, 60).AddComponent<Distances>();
            d.WeaponRange = Label(d.gameObject, "Range", "1");
            d.Offensive = Label(d.gameObject, "Offensive", "", false);
            d.Defensive = Label(d.gameObject, "Defensive", "", false);
            cc.Distances = d;

            var idGo = Sprite(go, "Identity", "identity-unknown").gameObject.At(60, 90);
            idGo.AddComponent<Animation>();
            var ib = idGo.AddComponent<IdentityButton>();
            ib.Sprite = idGo.GetComponent<UISprite>();
            ib.IdentityLabel = Label(idGo, "Label");
            ib.Card = cc;
            ib.AutoHide = true;
            cc.Identity = ib;

            cc.PortraitCardArea = Area(go, "Portrait", 150, 125, CardPrefab, true);
            var se = Node(go, "SE").AddComponent<SEQueue>();
            // SEQueue gets two AudioSources, A and B, on child nodes.
            se.Players = new[] { Node(se.gameObject, "A").AddComponent<AudioSource>(), Node(se.gameObject, "B").AddComponent<AudioSource>() };
            cc.SEQueue = se;
            cc.Dark = Sprite(go, "Dark", "dark", false).Size(150, 200).gameObject;
            cc.Selector = Sprite(go, "Selector", "selector", false).Size(150, 200).gameObject;
            // The selector overlay holds a CharacterCardSelector that points back to this card.
            cc.Selector.AddComponent<CharacterCardSelector>().CharacterCard = cc;
            cc.ProgressBar = CountDown(go);
            cc.ProgressBar.gameObject.At(0, -110);
        }
    }
}
