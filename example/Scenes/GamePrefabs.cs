// Example host: the game prefabs (card sprite, skill button, input handlers, params UIs, tooltips,
// effects, result panel) built in code from the project's components, each built once and cached.
using System;
using System.Collections.Generic;
using UnityEngine;
using THBattle.Scene.Common.Helpers;
using THBattle.Scene.Common;
using THBattle.Scene.Game;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Character;
using THBattle.Scene.Game.Effects;
using THBattle.Scene.Game.InputHandler;
using THBattle.Scene.Game.OperationZone;

namespace Example
{
    public static class GamePrefabs
    {
        // ---- small builders (also used by RoomScene)
        public static GameObject Node(GameObject parent, string name, bool active = true)
        {
            // After parenting, local position and scale are reset, so every child starts at its
            // parent's origin at unit scale.
            var go = new GameObject(name);
            if (parent != null)
                go.transform.parent = parent.transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one;
            if (!active)
                go.SetActive(false);
            return go;
        }

        /// <summary>
        /// Extension that returns the same object so placement can be chained after creation.
        /// </summary>
        public static GameObject At(this GameObject go, float x, float y)
        {
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        public static T At<T>(this T c, float x, float y) where T : Component
        {
            c.gameObject.At(x, y);
            return c;
        }

        /// <summary>
        /// Returns the widget so Size can be chained, as in Sprite(...).Size(100, 40).
        /// </summary>
        public static T Size<T>(this T w, int width, int height) where T : UIWidget
        {
            w.width = width;
            w.height = height;
            return w;
        }

        public static UIWidget Widget(GameObject p, string name, int w, int h, bool active = true)
        {
            return Node(p, name, active).AddComponent<UIWidget>().Size(w, h);
        }

        public static UILabel Label(GameObject p, string name, string text = "", bool active = true)
        {
            var l = Node(p, name, active).AddComponent<UILabel>().Size(200, 20);
            l.text = text;
            return l;
        }

        public static UISprite Sprite(GameObject p, string name, string sprite = null, bool active = true)
        {
            // The sprite name may stay null for sprites whose image is set later.
            var s = Node(p, name, active).AddComponent<UISprite>().Size(32, 32);
            s.spriteName = sprite;
            return s;
        }

        /// <summary>
        /// A 100 by 40 sprite named "button" with a text label child. The optional action is
        /// wrapped in a lambda for NGUI's onClick list.
        /// </summary>
        public static UIButton Button(GameObject p, string name, string text, Action onClick = null)
        {
            var go = Sprite(p, name, "button").Size(100, 40).gameObject;
            var b = go.AddComponent<UIButton>();
            Label(go, "Label", text);
            if (onClick != null)
                EventDelegate.Add(b.onClick, () => onClick());
            return b;
        }

        public static UIGrid Grid(GameObject p, string name, float cw, float ch, int perLine = 0)
        {
            var g = Node(p, name).AddComponent<UIGrid>();
            g.cellWidth = cw;
            g.cellHeight = ch;
            // maxPerLine 0 puts no limit on cells per line.
            g.maxPerLine = perLine;
            return g;
        }

        public static TimeoutCountDown CountDown(GameObject p)
        {
            // Built hidden and disabled, so nothing counts down until it is enabled.
            var go = Node(p, "CountDown", false);
            go.AddComponent<UISprite>().Size(200, 8).spriteName = "countdown";
            var c = go.AddComponent<TimeoutCountDown>();
            c.enabled = false;
            return c;
        }

        public static CardArea Area(GameObject p, string name, int w, int h, GameObject spritePrefab, bool center = false)
        {
            var a = Widget(p, name, w, h).gameObject.AddComponent<CardArea>();
            // The cell width of 91 matches the 91-pixel-wide card sprite built in BuildCard.
            a.CellWidth = 91;
            a.OverflowSize = 8;
            a.TweenDuration = 0.3f;
            a.Center = center;
            // A straight line from 0 to 1 makes card tweens move at constant speed over 0.3 s.
            a.TweenCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            a.SpritePrefab = spritePrefab;
            return a;
        }

        /// <summary>
        /// Builds into slot at most once while the object lives, and again if it was destroyed. The
        /// slot is filled before build runs.
        /// </summary>
        static GameObject Cached(ref GameObject slot, string name, Action<GameObject> build)
        {
            if (slot == null) {
                slot = EngineHost.NewPrefab(name);
                build(slot);
            }
            return slot;
        }

        // ---- cards
        static GameObject _card, _morphCard, _cardTooltip, _cardRow, _skillButton;

        /// <summary>Builds the parts of a card sprite on go (also used inside tooltips and pindian).</summary>
        public static CardSprite BuildCard(GameObject go)
        {
            // The card is 91 by 125. Number and suit sit at its upper left, and the shown and
            // equip tags start hidden.
            go.AddComponent<UISprite>().Size(91, 125);
            var cs = go.AddComponent<CardSprite>();
            go.AddComponent<Animation>();
            cs.NumberSprite = Sprite(go, "Number").At(-36, 50);
            cs.SuitSprite = Sprite(go, "Suit").At(-36, 30);
            cs.ShownCardTag = Sprite(go, "ShownTag", "tag-shown", false).gameObject;
            cs.EquipCardTag = Sprite(go, "EquipTag", "tag-equip", false).gameObject;
            go.AddComponent<CardDestroyer>().enabled = false;  // enabled when the fade ends
            // FadeClip watches the Animation added above and is what turns the CardDestroyer on.
            go.AddComponent<FadeClip>();
            return cs;
        }

        public static GameObject CardPrefab
        {
            get
            {
                return Cached(ref _card, "Card", go => {
                    // Only the full card prefab gets a tooltip and long-press firing. Cards
                    // embedded in tooltips and pindian are built bare.
                    BuildCard(go).TooltipPrefab = CardTooltipPrefab;
                    go.AddComponent<FireTooltipOnLongPress>();
                });
            }
        }

        public static GameObject MorphCardPrefab
        {
            // The morph variant adds a UIToggle so a card can be picked in a selection, with no
            // tooltip.
            get { return Cached(ref _morphCard, "MorphCard", go => { BuildCard(go); go.AddComponent<UIToggle>(); }); }
        }

        public static GameObject CardTooltipPrefab
        {
            get
            {
                return Cached(ref _cardTooltip, "CardTooltip", go => {
                    go.AddComponent<UISprite>().Size(300, 160).spriteName = "tooltip";
                    var t = go.AddComponent<CardTooltip>();
                    // The tooltip embeds a bare card on a child placed left of the description.
                    t.CardSprite = BuildCard(Node(go, "Card").At(-90, 0));
                    t.Description = Label(go, "Description").At(60, 0);
                });
            }
        }

        public static GameObject CardRowPrefab
        {
            get
            {
                return Cached(ref _cardRow, "CardRow", go => {
                    go.AddComponent<UIWidget>().Size(700, 135);
                    var r = go.AddComponent<CardRow>();
                    r.Label = Label(go, "Label").At(-300, 0);
                    // The row's card area is offset to the right of the row label at -300.
                    r.CardArea = Area(go, "Cards", 560, 125, CardPrefab);
                    r.CardArea.gameObject.At(-200, 0);
                });
            }
        }

        static CardRowList Rows(GameObject p, string name)
        {
            var go = Widget(p, name, 700, 135).gameObject;
            var rows = go.AddComponent<CardRowList>();
            rows.AdjustWidget = go.GetComponent<UIWidget>();
            rows.Grid = go.AddComponent<UIGrid>();
            // A cell height of 135 matches the row prefab's height, and one row per line stacks
            // rows vertically.
            rows.Grid.cellHeight = 135;
            rows.Grid.maxPerLine = 1;
            rows.RowPrefab = CardRowPrefab;
            return rows;
        }

        public static GameObject SkillButtonPrefab
        {
            get
            {
                return Cached(ref _skillButton, "SkillButton", go => {
                    var bg = go.AddComponent<UISprite>().Size(120, 36);
                    var b = go.AddComponent<SkillButton>();
                    b.Background = bg;
                    b.Toggle = go.AddComponent<UIToggle>();
                    b.Label = Label(go, "Label");
                    b.EnabledSpriteName = "skill-enabled";
                    b.DisabledSpriteName = "skill-disabled";
                    // A change of the toggle calls the SkillButton's OnToggleClick by name.
                    EventDelegate.Add(b.Toggle.onChange, new EventDelegate(b, "OnToggleClick"));
                });
            }
        }

        // ---- character tooltips and panels
        static GameObject _charTooltip, _charFigure, _shownCards, _result, _pindian, _showCards, _ray;

        public static GameObject CharacterTooltipPrefab
        {
            get
            {
                return Cached(ref _charTooltip, "CharacterTooltip", go => {
                    go.AddComponent<UISprite>().Size(360, 160).spriteName = "tooltip";
                    var t = go.AddComponent<CharacterTooltip>();
                    t.Portrait = Sprite(go, "Portrait").At(-120, 0);
                    t.Description = Label(go, "Description").At(60, 0);
                });
            }
        }

        public static GameObject CharacterFigurePrefab
        {
            get
            {
                return Cached(ref _charFigure, "CharacterFigure", go => {
                    go.AddComponent<UIWidget>().Size(500, 400);
                    var f = go.AddComponent<CharacterFigure>();
                    f.Texture = Node(go, "Figure").At(-120, 0).AddComponent<UITexture>();
                    f.Description = Label(go, "Description").At(150, 0);
                });
            }
        }

        /// <summary>Adds hover tooltips (long press) of a character to go.</summary>
        public static CharacterTooltipIgniter TooltipIgniter(GameObject go)
        {
            var i = go.AddComponent<CharacterTooltipIgniter>();
            // The igniter gets both the small tooltip and the large figure prefab.
            i.CharacterTooltipPrefab = CharacterTooltipPrefab;
            i.CharacterFigurePrefab = CharacterFigurePrefab;
            go.AddComponent<FireTooltipOnLongPress>();
            return i;
        }

        public static GameObject ShownCardsPanelPrefab
        {
            get
            {
                return Cached(ref _shownCards, "ShownCardsPanel", go => {
                    go.AddComponent<UISprite>().Size(720, 140).spriteName = "panel";
                    // The shown-cards panel uses the same row list as the peer-card chooser below.
                    go.AddComponent<ShownCardsPanel>().Rows = Rows(go, "Rows");
                    go.AddComponent<ClickToDestroy>();
                });
            }
        }

        public static GameObject ResultPanelPrefab
        {
            get
            {
                return Cached(ref _result, "ResultPanel", go => {
                    go.AddComponent<UISprite>().Size(600, 400).spriteName = "panel";
                    var r = go.AddComponent<ResultPanel>();
                    r.Sprite = Sprite(go, "Result").At(0, 150);
                    r.Label = Label(go, "Players");
                    r.CloseLabel = Label(go, "Close").At(0, -170);
                    go.AddComponent<ClickToDestroy>();
                });
            }
        }

        // ---- effects
        public static GameObject PindianEffectPrefab
        {
            get
            {
                return Cached(ref _pindian, "PindianEffect", go => {
                    go.AddComponent<UIWidget>().Size(400, 250);
                    var p = go.AddComponent<PindianEffect>();
                    // The container starts hidden, so the names and cards appear only when it is
                    // activated.
                    var c = Node(go, "Container", false);
                    p.Container = c;
                    p.SourceName = Label(c, "SourceName").At(-100, 90);
                    p.TargetName = Label(c, "TargetName").At(100, 90);
                    p.SourceCard = BuildCard(Node(c, "SourceCard").At(-100, 0));
                    p.TargetCard = BuildCard(Node(c, "TargetCard").At(100, 0));
                });
            }
        }

        public static GameObject ShowCardsPrefab
        {
            get
            {
                return Cached(ref _showCards, "ShowCards", go => {
                    go.AddComponent<UISprite>().Size(100, 150).spriteName = "panel";
                    var s = go.AddComponent<ShowCards>();
                    s.Title = Label(go, "Title").At(0, 80);
                    s.Cards = Grid(go, "Cards", 95, 130);
                    s.CardSpritePrefab = CardPrefab;
                });
            }
        }

        public static GameObject RayPrefab
        {
            get
            {
                return Cached(ref _ray, "Ray", go => {
                    go.AddComponent<UISprite>().Size(10, 6).spriteName = "ray";
                    // Both tweens are built disabled. Width grows from 10 over 0.3 s, and alpha
                    // fades from 1 to 0 over 2 s.
                    var w = go.AddComponent<TweenWidth>();
                    w.from = 10;
                    w.duration = 0.3f;
                    w.enabled = false;
                    var a = go.AddComponent<TweenAlpha>();
                    a.from = 1;
                    a.to = 0;
                    a.duration = 2;
                    a.enabled = false;
                });
            }
        }

        // ---- input handlers: prefab name = handler class name
        static Dictionary<string, GameObject> _handlers = new Dictionary<string, GameObject>();
        static GameObject _optionButton, _girl, _smallGirl, _sorterGirl, _morph;

        static T Handler<T>(string position, int w, int h, bool sink) where T : UserInputHandler
        {
            // The prefab is named after the handler class, for example "UIChooseGirl", and
            // Position is one of HandlerPositions.
            var go = EngineHost.NewPrefab(typeof(T).Name);
            go.AddComponent<UIWidget>().Size(w, h);
            var hd = go.AddComponent<T>();
            hd.Position = position;
            // Handlers built with sink also get a GameUIEventSink on their root.
            if (sink)
                go.AddComponent<GameUIEventSink>();
            return hd;
        }

        static void SelectTarget(UISelectTarget t)
        {
            // The prompt content starts hidden at y -120, with the countdown just below it at
            // -145.
            var c = Widget(t.gameObject, "Content", 400, 40, false).gameObject.At(0, -120);
            t.Content = c;
            t.Prompt = Label(c, "Prompt");
            t.CountDown = CountDown(t.gameObject);
            t.CountDown.gameObject.At(0, -145);
        }

        /// <summary>
        /// Maps a handler class name to a freshly built prefab. Any name without a case throws
        /// ArgumentException carrying that name.
        /// </summary>
        static GameObject Build(string cls)
        {
            switch (cls) {
            case "UIDoActionStage": { var h = Handler<UIDoActionStage>("Action", 800, 300, false); SelectTarget(h); return h.gameObject; }
            case "UIDoPassiveAction": { var h = Handler<UIDoPassiveAction>("Action", 800, 300, false); SelectTarget(h); return h.gameObject; }
            case "UIDoRejectCardResponse": { var h = Handler<UIDoRejectCardResponse>("Action", 800, 300, false); SelectTarget(h); return h.gameObject; }
            case "UIChooseOption": {
                var h = Handler<UIChooseOption>("Center", 400, 120, false);
                h.Content = Widget(h.gameObject, "Content", 400, 120, false).gameObject;
                h.Prompt = Label(h.Content, "Prompt").At(0, 30);
                h.ButtonArea = Widget(h.Content, "Buttons", 400, 40).gameObject.At(0, -20);
                h.CountDown = CountDown(h.gameObject);
                h.ButtonPrefab = Cached(ref _optionButton, "OptionButton", go => {
                    go.AddComponent<UISprite>().Size(100, 40).spriteName = "button";
                    var b = go.AddComponent<ChooseOptionButton>();
                    b.Button = go.AddComponent<UIButton>();
                    b.Label = Label(go, "Label");
                });
                return h.gameObject;
            }
            case "UIChooseGirl": {
                var h = Handler<UIChooseGirl>("Center", 400, 400, true);
                h.Prompt = Label(h.gameObject, "Prompt").At(0, 220);
                // Cells of 125 by 165, three per line, leave 5-pixel gaps around the 120 by 160
                // selectors.
                h.Grid = Grid(h.gameObject, "Grid", 125, 165, 3);
                h.CountDown = CountDown(h.gameObject);
                h.SelectorPrefab = Cached(ref _girl, "GirlSelector", go => GirlSelector(go, 120, 160));
                // The small selector has the same parts at 80 by 106.
                h.SmallSelectorPrefab = Cached(ref _smallGirl, "SmallGirlSelector", go => GirlSelector(go, 80, 106));
                return h.gameObject;
            }
            case "UIChooseIndividualCard": {
                var h = Handler<UIChooseIndividualCard>("Center", 600, 140, true);
                h.CardArea = Area(h.gameObject, "Cards", 560, 125, CardPrefab, true);
                h.CountDown = CountDown(h.gameObject);
                return h.gameObject;
            }
            case "UIChoosePeerCard": {
                var h = Handler<UIChoosePeerCard>("Center", 720, 140, true);
                h.Rows = Rows(h.gameObject, "Rows");
                h.CountDown = CountDown(h.gameObject);
                return h.gameObject;
            }
            case "UIHarvestChoose": {
                var h = Handler<UIHarvestChoose>("Center", 500, 300, true);
                h.Prompt = Label(h.gameObject, "Prompt").At(0, 160);
                h.Cards = Grid(h.gameObject, "Cards", 95, 130, 5);
                h.CardPrefab = CardPrefab;
                h.CountDown = CountDown(h.gameObject);
                return h.gameObject;
            }
            case "UIKokoroHopeMask": {
                var h = Handler<UIKokoroHopeMask>("Center", 600, 300, false);
                h.DeckTop = Pile(h.gameObject, "DeckTop", 70);
                h.WhatYouGot = Pile(h.gameObject, "WhatYouGot", -70);
                h.CardPrefab = CardPrefab;
                h.CountDown = CountDown(h.gameObject);
                return h.gameObject;
            }
            case "UIRanProphet": {
                var h = Handler<UIRanProphet>("Center", 600, 300, false);
                h.DeckTop = Pile(h.gameObject, "DeckTop", 70);
                h.DeckBottom = Pile(h.gameObject, "DeckBottom", -70);
                h.CardPrefab = CardPrefab;
                h.CountDown = CountDown(h.gameObject);
                return h.gameObject;
            }
            case "UIGalgameDialog": {
                var h = Handler<UIGalgameDialog>("Dialog", 800, 200, false);
                h.Avatar = Sprite(h.gameObject, "Avatar").At(-330, 0);
                h.Name = Label(h.gameObject, "Name").At(-150, 70);
                h.Dialog = Label(h.gameObject, "Dialog").At(0, 0);
                h.Voice = h.gameObject.AddComponent<AudioSource>();
                return h.gameObject;
            }
            case "UICharacterSorter": {
                var h = Handler<UICharacterSorter>("Center", 500, 165, true);
                var sorter = Grid(h.gameObject, "Sorter", 100, 135);
                sorter.sorting = UIGrid.Sorting.Horizontal;
                h.Sorter = sorter.gameObject;
                // The dark overlay is the size of one sorter cell.
                h.Dark = Sprite(h.gameObject, "Dark", "dark").Size(100, 135).gameObject;
                h.CountDown = CountDown(h.gameObject);
                h.SelectorPrefab = Cached(ref _sorterGirl, "SorterGirlSelector", go => {
                    var s = go.AddComponent<SorterGirlSelector>();
                    s.Portrait = go.AddComponent<UISprite>().Size(95, 130);
                    // Because it has a UIDragDropItem, Host's drag command leaves moving the
                    // selector to NGUI instead of reparenting it.
                    go.AddComponent<UIDragDropItem>();
                    TooltipIgniter(go).SorterGirlSelector = s;
                });
                return h.gameObject;
            }
            }
            throw new ArgumentException(cls);
        }

        static void GirlSelector(GameObject go, int w, int h)
        {
            // Each girl selector is a clickable sprite with long-press tooltips.
            go.AddComponent<UISprite>().Size(w, h);
            go.AddComponent<UIButton>();
            TooltipIgniter(go).GirlSelector = go.AddComponent<GirlSelector>();
        }

        static UIGrid Pile(GameObject p, string name, float y)
        {
            // Cards lie in a row starting at x -250. The label sits 60 above and 30 further left,
            // so DeckTop at y 70 puts its label at (-280, 130).
            var g = Grid(p, name, 95, 130);
            g.sorting = UIGrid.Sorting.Horizontal;
            g.gameObject.At(-250, y);
            g.gameObject.AddComponent<UIWidget>().Size(600, 130);
            // The container lets dragged cards be dropped into this pile.
            g.gameObject.AddComponent<UIDragDropContainer>();
            Label(p, name + "Label", name).At(-280, y + 60);
            return g;
        }

        /// <summary>The input handler prefab of a handler class (its class name).</summary>
        public static GameObject InputHandler(string cls)
        {
            // Cached per class name, and rebuilt if the cached object was destroyed.
            GameObject go;
            if (!_handlers.TryGetValue(cls, out go) || go == null)
                _handlers[cls] = go = Build(cls);
            return go;
        }

        /// <summary>
        /// The only Position values given to handlers in Build.
        /// </summary>
        public static string[] HandlerPositions = { "Action", "Center", "Dialog" };

        public static GameObject MorphingPrefab
        {
            get
            {
                return Cached(ref _morph, "MorphingCardSelection", go => {
                    go.AddComponent<UIWidget>().Size(500, 140);
                    var m = go.AddComponent<MorphingCardSelection>();
                    m.Grid = Grid(go, "Grid", 95, 130);
                    // The selection grid holds morph cards, which have the toggle.
                    m.CardPrefab = MorphCardPrefab;
                });
            }
        }
    }

    /// <summary>Plays the part of the card's Fade clip: half a second after it starts, its last key enables the CardDestroyer.</summary>
    public class FadeClip : MonoBehaviour
    {
        /// <summary>
        /// A negative value means the current Fade has not yet been seen playing.
        /// </summary>
        float _start = -1;

        /// <summary>
        /// The first frame that sees Fade playing records the time. The first frame at least 0.5 s
        /// later stops it and enables the destroyer. For example, Fade first seen at 1.0 s stops at
        /// 1.5 s, about ten frames of 0.05 s.
        /// </summary>
        void Update()
        {
            var anim = GetComponent<Animation>();
            // Nothing happens while no Fade is playing.
            if (!anim.IsPlaying("Fade"))
                return;
            if (_start < 0)
                _start = Time.time;
            else if (Time.time - _start >= 0.5f) {
                anim.Stop("Fade");
                GetComponent<CardDestroyer>().enabled = true;
            }
        }
    }
}
