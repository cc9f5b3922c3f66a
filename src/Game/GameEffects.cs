/*
 * Turns game events raised by the Python game logic into visual and audio effects in the Unity
 * scene. OnGameEvent holds the Python GIL and routes each event by name to a handler. Action
 * events are matched against every class name in the action's Python class chain, so one action
 * can fire several effects. Card migrations become a flat instruction list from a Python helper,
 * which a small stack machine runs to create, move, gray and fade card sprites. Sprites it creates
 * are tracked by sync id in a dictionary that a background coroutine prunes of destroyed entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using THBattle.Core;
using THBattle.Scene.Common;
using THBattle.Scene.Game.Card;
using THBattle.Scene.Game.Effects;
using UnityEngine;
using static Accio;
using Python.Runtime;

namespace THBattle.Scene.Game
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class GameEffects : MonoBehaviour
    {
        /// <summary>
        /// Card areas that the migration stack machine pushes for the AreaDrop, AreaDeck and
        /// AreaHand opcodes; the hand and drop areas are also searched for an existing sprite
        /// before a new one is made.
        /// </summary>
        public CardArea DroppedArea;
        public CardArea DeckArea;
        public CardArea HandCardArea;
        public GameUI GameUi;
        public Danmaku Danmaku;

        /// <summary>
        /// Prefabs that the effect handlers instantiate under Panel, under a card area, or beside
        /// the character positioners.
        /// </summary>
        public GameObject CardPrefab;
        public GameObject Panel;
        public GameObject ShowCardPrefab;
        public GameObject PindianEffectPrefab;
        public GameObject RayPrefab;

        /// <summary>
        /// Sprites made by Get/Create instructions, keyed by card sync id, so later instructions
        /// for the same card reuse the sprite while it lives; entries whose sprite has been
        /// destroyed stay until CardSpritesInFlightGc removes them.
        /// </summary>
        Dictionary<int, CardSprite> _cardSpritesInFlight = new Dictionary<int, CardSprite>();

        void Start()
        {
            StartCoroutine(CardSpritesInFlightGc());
        }

        /// <summary>
        /// Runs for the life of the component; every five seconds, at end of frame, it drops
        /// entries whose sprite compares equal to null (Unity's == reports destroyed objects as
        /// null), but only once more than 50 entries have built up.
        /// </summary>
        IEnumerator CardSpritesInFlightGc()
        {
            while (true)
            {
                yield return new WaitForSeconds(5);
                yield return new WaitForEndOfFrame();
                if (_cardSpritesInFlight.Count > 50)
                {
                    // Keys are copied to an array first because removing from a dictionary while
                    // enumerating it throws.
                    var corpses = (from i in _cardSpritesInFlight
                        where i.Value == null
                        select i.Key).ToArray();
                    foreach (var id in corpses)
                    {
                        _cardSpritesInFlight.Remove(id);
                    }
                }
            }
        }

        /// <summary>
        /// Event names not listed are ignored; the GIL is held for the whole switch because every
        /// branch touches Python objects, and a PythonException from any handler is logged against
        /// this game object instead of propagating.
        /// </summary>
        void OnGameEvent(GameEvent ev)
        {
            try
            {
                using (WarpGate.WithGIL())
                {
                    switch (ev.EventName)
                    {
                        case "card_migration":
                            CardMigrationEffects(ev);
                            break;
                        case "action_before":
                            ActionBeforeEffectDispatcher(ev.Game, ev.Arg);
                            break;
                        case "action_apply":
                            ActionApplyEffectDispatcher(ev.Game, ev.Arg);
                            break;
                        case "action_after":
                            ActionAfterEffectDispatcher(ev.Game, ev.Arg);
                            break;
                        case "fatetell":
                            FatetellEffects(ev.Game, ev.Arg);
                            break;
                        case "user_input_start":
                            UserInputStartEffects(ev.Game, ev.Arg);
                            break;
                        case "user_input":
                            UserInputEffects(ev.Game, ev.Arg);
                            break;
                        case "user_input_finish":
                            UserInputFinishEffects(ev.Game, ev.Arg);
                            break;
                        case "game_roll_result":
                            GameRollResultEffects(ev.Game, ev.Arg);
                            break;
                        case "reseat":
                            ReseatEffects(ev.Game, ev.Arg);
                            break;
                        case "showcards":
                            ShowCardsEffects(ev.Game, ev.Arg);
                            break;
                        case "switch_character":
                            GameUi.RefreshInputState(ev.Game);
                            break;
                        case "game_live":
                            GameLiveEffects(ev.Game, ev.Arg);
                            break;
                    }
                }
            }
            catch (PythonException e)
            {
                Debug.LogException(e, gameObject);
            }
        }

        /// <summary>
        /// Refreshes each character card and its identity, then the input state, then rebuilds the
        /// hand area from the local player's cards and shown cards; the empty PyList is the
        /// fallback passed to each attribute lookup, giving no cards when the attribute is absent.
        /// </summary>
        void GameLiveEffects(PyObject g, PyObject arg)
        {
            foreach (var i in GameUi.GetCharacterCards())
            {
                i.RefreshCharacterInfo();
                i.Identity.Update();
            }
            GameUi.RefreshInputState(g);

            var me = g._("me");
            var py_list = new PyList();
            var me_cards = (from c in me._("cards", py_list) select new CardProxy(c)).ToArray();
            var me_showncards = (from c in me._("showncards", py_list) select new CardProxy(c)).ToArray();

            GameUi.HandCardArea.Rebuild(me_cards, me_showncards, new CardProxy[0]);
        }

        /// <summary>
        /// Refreshes every character card first, then walks the class chain from the most derived
        /// class; a Damage action plays the hurt animation and its Action base then shows the apply
        /// text and sound.
        /// </summary>
        void ActionApplyEffectDispatcher(PyObject g, PyObject act)
        {
            foreach (var i in GameUi.GetCharacterCards())
            {
                i.RefreshCharacterInfo();
            }
            foreach (var type in PythonClassHierarchy(act))
            {
                switch (type)
                {
                    case "Damage":
                        DamageEffect(act);
                        break;

                    case "Action":
                        ActionApplyEffect(act);
                        break;
                }
            }
        }

        void ActionApplyEffect(PyObject act)
        {
            ActionEffectString("effect_string_apply", act);
            ActionSoundEffect("sound_effect", act);
        }

        /// <summary>
        /// Reads ui_meta.&lt;type&gt; with None as the fallback at each step, so a missing ui_meta
        /// or getter returns early; the getter is called with the action and any non-string result
        /// is dropped.
        /// </summary>
        void ActionSoundEffect(string type, PyObject act)
        {
            var nul = PyConstants.None;
            var ui_meta = act._("ui_meta", nul);
            var sound_getter = ui_meta._(type, nul);
            if (!sound_getter.IsTrue())
            {
                return;
            }
            var sound = sound_getter.Invoke(act).AsRecursive() as string;
            if (sound == null)
            {
                return;
            }
            // The sound plays on the target's card when ui_meta.play_sound_at_target is truthy,
            // otherwise on the source's card; a falsy character means no sound.
            var connect_point = ui_meta._("play_sound_at_target", nul).IsTrue() ? act._("target") : act._("source");
            if (!connect_point.IsTrue())
            {
                return;
            }
            var connect_ccard = GameUi.FindCharacterCard(new CharacterProxy(connect_point));
            connect_ccard.QueueSoundEffect(Resources.Load("THB/Voice/" + sound) as AudioClip);
        }

        /// <summary>
        /// Blends the Hurt animation on the damaged character's card.
        /// </summary>
        void DamageEffect(PyObject act)
        {
            var target = GameUi.FindCharacterCard(new CharacterProxy(act._("target")));
            target.GetComponent<Animation>().Blend("Hurt");
        }

        /// <summary>
        /// Collects __name__ from the action's class, then each __base__, stopping before the base
        /// object type, so the result runs most derived first. For example, class Damage(Action)
        /// yields ["Damage", "Action"]. Classes are compared by handle, and only __base__ is
        /// followed.
        /// </summary>
        BetterList<string> PythonClassHierarchy(PyObject act)
        {
            var ret = new BetterList<string>();
            var t = PyConstants.BaseObjectType;
            var act_t = act._("__class__");
            while (t.Handle != act_t.Handle)
            {
                ret.Add(act_t._("__name__").As<string>());
                act_t = act_t._("__base__");
            }
            return ret;
        }

        /// <summary>
        /// Updates every card's tags, then runs the Pindian, PlayerTurn and Action effects for each
        /// matching name in the class chain.
        /// </summary>
        void ActionBeforeEffectDispatcher(PyObject g, PyObject act)
        {
            foreach (var i in GameUi.GetCharacterCards())
            {
                i.UpdateTags();
            }
            foreach (var type in PythonClassHierarchy(act))
            {
                switch (type)
                {
                    case "Pindian":
                        PindianEffect(act);
                        break;

                    case "PlayerTurn":
                        PlayerTurnEffect(act);
                        break;

                    case "Action":
                        ActionBeforeEffect(act);
                        break;
                }
            }
        }

        void PindianEffect(PyObject act)
        {
            // The spawned prefab gets the action and draws the comparison itself.
            var obj = NGUITools.AddChild(Panel, PindianEffectPrefab);
            obj.GetComponent<PindianEffect>().Set(act);
        }

        /// <summary>
        /// Shows the before text, then, if ui_meta.ray exists, calls it and treats each returned
        /// item as a (source, destination) pair.
        /// </summary>
        void ActionBeforeEffect(PyObject act)
        {
            ActionEffectString("effect_string_before", act);
            var nothing = PyConstants.None;
            var meta = act._("ui_meta", nothing);
            if (!meta.IsTrue())
            {
                return;
            }
            var ray_func = meta._("ray", nothing);
            if (!ray_func.IsTrue())
            {
                return;
            }
            var ray_returns = ray_func.Invoke(act);
            var touchedCharacterCards = new List<Character.CharacterCard>(8);
            // Self-targeted pairs draw nothing. Each other pair draws one ray, but its target is
            // shaken only once. For example, pairs (A,B), (A,C), (A,B) draw three rays and shake B
            // and C once each.
            foreach (var src_dst in ray_returns)
            {
                var from = GameUi.FindCharacterCard(new CharacterProxy(src_dst[0]));
                var to = GameUi.FindCharacterCard(new CharacterProxy(src_dst[1]));
                if (from == to)
                {
                    continue;
                }
                Ray(from, to);
                touchedCharacterCards.Add(to);
            }
            var distinct = touchedCharacterCards.Distinct();
            foreach (var i in distinct)
            {
                i.GetComponent<Animation>().Blend("Shake");
            }
        }

        void AddGameDanmaku(string text)
        {
            // Adds a fixed markup prefix to every game message and sends it to the "game" danmaku
            // channel.
            Danmaku.AddThbCodeDanmaku("|B|cff0000ff>> |r" + text, "game");
        }

        /// <summary>
        /// Calls ui_meta.&lt;type&gt; with the action. A falsy result such as None, "" or an empty
        /// list shows nothing. A list or tuple adds one danmaku per element, in order, and any
        /// other result becomes a single string.
        /// </summary>
        void ActionEffectString(string type, PyObject act)
        {
            var nul = PyConstants.None;
            var ui_meta = act._("ui_meta", nul);
            if (!ui_meta.IsTrue())
            {
                return;
            }
            var es = ui_meta._(type, nul);
            if (!es.IsTrue())
            {
                return;
            }
            var text = es.Invoke(act);
            if (!text.IsTrue())
            {
                return;
            }
            if (text.IsInstance(new PyTuple(new[] { PyConstants.ListType, PyConstants.TupleType })))
            {
                foreach (var s in text)
                {
                    AddGameDanmaku(s.As<string>());
                }
            }
            else
            {
                AddGameDanmaku(text.As<string>());
            }
        }

        /// <summary>
        /// Sets CurrentTurn on the one card whose character handle matches the turn's target and
        /// clears it on all others, then adds a divider line to the game history.
        /// </summary>
        void PlayerTurnEffect(PyObject act)
        {
            var target = act._("target");
            foreach (var i in GameUi.GetCharacterCards())
            {
                i.CurrentTurn = target.Handle == i.Character.Raw.Handle;
            }
            Danmaku.AddHistory("--------------------", "game");
        }

        void ShowCardsEffects(PyObject g, PyObject arg)
        {
            // arg is the showing character followed by a sequence of cards.
            var tgt = new CharacterProxy(arg[0]);
            var cards = (from c in arg[1] select new CardProxy(c)).ToArray();

            var go = NGUITools.AddChild(Panel, ShowCardPrefab);
            var sc = go.GetComponent<Game.Effects.ShowCards>();
            sc.Set(tgt, cards);
        }

        /// <summary>
        /// Rotates the player list so the local player comes first, then reparents each card to the
        /// positioner with the same index and tweens it to local (0, 0, -1) over 1.5 seconds.
        /// </summary>
        void ReseatEffects(PyObject g, PyObject arg)
        {
            var all_players = g._("players");
            var all_players_l = all_players.ToArray();
            // rotate the list until I am the head.
            var me = g._("me");
            var me_pos = Array.IndexOf(all_players_l, me);
            // Example: players [A, B, C, D] with me = C gives me_pos 2 and display order [C, D, A,
            // B], so C takes positioner 0. If me is not found, IndexOf gives -1, Skip(-1) keeps
            // the whole list and Take(-1) is empty, so the order is unchanged.
            var display_order = all_players_l.Skip(me_pos).Concat(all_players_l.Take(me_pos));
            var pc = (from pl in display_order select GameUi.FindCharacterCard(new CharacterProxy(pl))).ToArray();

            for (var i = 0; i < all_players_l.Length; i++)
            {
                pc[i].transform.parent = GameUi.GcpPositioners[i].transform;
                TweenPosition.Begin(pc[i].gameObject, 1.5f, new Vector3(0, 0, -1));
            }
        }

        /// <summary>
        /// p is a player object; the username of its account is shown in the game danmaku.
        /// </summary>
        void GameRollResultEffects(PyObject g, PyObject p)
        {
            Danmaku.AddDanmaku(string.Format("Roll：[ff0000]{0}[-]点数最大", p._("account")._("username").As<string>()), "game");
        }

        void FatetellEffects(PyObject g, PyObject arg)
        {
            // The prompt text comes from the Fatetell class's ui_meta in the Python actions
            // module, given the fatetell argument.
            var f = PythonEngine.ImportModule("gamepack.thb.actions")._("Fatetell")
                      ._("ui_meta").InvokeMethod("fatetell_prompt_string", arg);
            var danmaku_str = f.As<string>();
            Danmaku.AddThbCodeDanmaku(danmaku_str, "game");
        }

        /// <summary>
        /// Undoes UserInputStartEffects for the same inputlet, arg[1]: stops the actor's countdown
        /// and clears its InAction flag.
        /// </summary>
        void UserInputFinishEffects(PyObject g, PyObject arg)
        {
            var ilet = new Inputlet(arg[1]);

            var cc = GameUi.FindCharacterCard(new CharacterProxy(ilet.Actor));
            cc.StopCountDown();
            cc.InAction = false;
        }

        /// <summary>
        /// Per-input events are received but produce no effect.
        /// </summary>
        void UserInputEffects(PyObject g, PyObject arg)
        {
        }

        /// <summary>
        /// arg[0] is the input transaction and arg[1] the inputlet. When the transaction is
        /// ActionStageAction, every sprite in the drop area gets a queued Fade.
        /// </summary>
        void UserInputStartEffects(PyObject g, PyObject arg)
        {
            var input = new InputTransaction(arg[0], g);
            var ilet = new Inputlet(arg[1]);
            if (input.Name == "ActionStageAction")
            {
                var dropped_cards = DroppedArea.GetComponentsInChildren<CardSprite>();
                foreach (var i in dropped_cards)
                {
                    i.GetComponent<Animation>().PlayQueued("Fade");
                }
            }

            // Marks the inputlet's actor as acting and starts its countdown from the inputlet's
            // timeout; UserInputFinishEffects stops it.
            var actor = new CharacterProxy(ilet.Actor);
            var cc = GameUi.FindCharacterCard(actor);
            cc.InAction = true;
            cc.StartCountDown(ilet.Timeout);
        }

        void CardMigrationEffects(GameEvent ev)
        {
            using (WarpGate.WithGIL())
            {
                var effects_mod = PythonEngine.ImportModule("gamepack.thb.unityhelpers.effects");
                // The Python helper turns the game and the migration argument into a list that is
                // converted recursively to CLR objects. Its ints are opcodes and the other items
                // are operands for the stack machine.
                var instructions = (object[])effects_mod._("card_migration_instructions").Invoke(ev.Game, ev.Arg).AsRecursive();
                ExecuteCardMigrationInstructions(ev.Game, instructions);
                // The hand area is activated after every migration.
                HandCardArea.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Opcodes of the migration stack machine. The notes give each opcode's operands in push
        /// order, so the last one listed is on top of the stack, and after "-&gt;" what is pushed
        /// back. Nop is accepted and does nothing.
        /// </summary>
        public enum MigrateOpcode
        {
            Nop,
            Dup,  // () -> ref
            Get,  // (card, dst:CardArea) -> ref
            Create,  // (card, dst:CardArea) -> ref
            Move,  // (ref,  dst:CardArea)
            Fade,  // (ref)
            Gray,  // (ref)
            Ungray,  // (ref)
            Fatetell, // (ref)
            Show,  // (ref)
            Unshow,  // (ref)
            AreaHand,  // () -> hand
            AreaDeck,  // () -> deck
            AreaDrop,  // () -> drop
            AreaPort0,  // () -> port
            AreaPort1,  // () -> port
            AreaPort2,  // () -> port
            AreaPort3,  // () -> port
            AreaPort4,  // () -> port
            AreaPort5,  // () -> port
            AreaPort6,  // () -> port
            AreaPort7,  // () -> port
            AreaPort8,  // () -> port
            AreaPort9,  // () -> port
        };

        /// <summary>
        /// Runs the instructions as a postfix program: every non-int item is pushed, and every int
        /// is an opcode that pops its operands and may push a result. For example, [card, AreaDrop,
        /// Get, AreaHand, Move] pushes the card and the drop area, Get pops both and pushes a
        /// sprite, then AreaHand pushes the hand area and Move carries the sprite there. Ints can
        /// never be operands, ints with no case are ignored, and anything left on the stack is
        /// discarded.
        /// </summary>
        void ExecuteCardMigrationInstructions(PyObject g, object[] instructions)
        {
            if (instructions.Length == 0)
            {
                return;
            }
            var stack = new Stack();
            foreach (var obj in instructions)
            {
                // push all non-integer
                if (!(obj is int))
                {
                    stack.Push(obj);
                    continue;
                }
                switch ((MigrateOpcode)(int)obj)
                {
                    // Lets one sprite feed two consuming opcodes, for example ref, Dup, Gray,
                    // AreaDrop, Move grays the sprite and then moves it.
                    case MigrateOpcode.Dup:
                        {
                            stack.Push(stack.Peek());
                            break;
                        }
                    // Get and Create behave the same. They reuse a live in-flight sprite for the
                    // card's sync id, else a sprite in the hand area and then the drop area, else
                    // instantiate one under the destination area and register it. The destination
                    // area is only used when creating.
                    case MigrateOpcode.Get: // (card, dst:CardArea)
                    case MigrateOpcode.Create: // (card, dst:CardArea)
                        {
                            var dstarea = (CardArea)stack.Pop();
                            var card = (PyObject)stack.Pop();
                            var proxy = new CardProxy(card);
                            var id = proxy.SyncId;
                            CardSprite s;
                            // The null check skips entries whose sprite was destroyed but not yet
                            // pruned.
                            if (_cardSpritesInFlight.TryGetValue(id, out s) && s != null)
                            {
                                stack.Push(s);
                                s.UpdateCardInfo();
                                break;
                            }
                            Func<CardSprite, bool> p = (ss => ss.Card.SyncId == id);
                            s = HandCardArea.Sprites.FirstOrDefault(p);
                            s = s ?? DroppedArea.Sprites.FirstOrDefault(p);
                            if (s != null)
                            {
                                stack.Push(s);
                                s.UpdateCardInfo();
                                break;
                            }
                            // The new sprite is created directly under the destination area, so it
                            // starts there without CardArea.Migrate.
                            s = NGUITools.AddChild(dstarea.gameObject, CardPrefab).GetComponent<CardSprite>();
                            s.Card = proxy;
                            _cardSpritesInFlight[id] = s;
                            stack.Push(s);
                            break;
                        }
                    case MigrateOpcode.Move: // (ref, dst:CardArea)
                        {
                            // The destination area is on top of the stack and the sprite is just
                            // below it.
                            var dstarea = (CardArea)stack.Pop();
                            var spr = (CardSprite)stack.Pop();
                            CardArea.Migrate(spr, dstarea);
                            break;
                        }
                    case MigrateOpcode.Fade: // (ref)
                        {
                            var spr = (CardSprite)stack.Pop();
                            spr.GetComponent<Animation>().PlayQueued("Fade");
                            break;
                        }
                    case MigrateOpcode.Gray:
                    case MigrateOpcode.Ungray:
                        {
                            var spr = (CardSprite)stack.Pop();
                            // One branch serves both opcodes: Gray sets the flag and Ungray clears
                            // it.
                            spr.Gray = (MigrateOpcode)(int)obj == MigrateOpcode.Gray;
                            break;
                        }
                    case MigrateOpcode.Fatetell:
                        {
                            var spr = (CardSprite)stack.Pop();
                            spr.GetComponent<Animation>().Blend("Fatetell");
                            break;
                        }
                    case MigrateOpcode.Show:
                    case MigrateOpcode.Unshow:
                        {
                            var spr = (CardSprite)stack.Pop();
                            // Show sets Shown and Unshow clears it.
                            spr.Shown = (MigrateOpcode)(int)obj == MigrateOpcode.Show;
                            break;
                        }
                    case MigrateOpcode.AreaHand:
                        {
                            stack.Push(HandCardArea);
                            break;
                        }
                    case MigrateOpcode.AreaDeck:
                        {
                            stack.Push(DeckArea);
                            break;
                        }
                    case MigrateOpcode.AreaDrop:
                        {
                            stack.Push(DroppedArea);
                            break;
                        }
                    case MigrateOpcode.AreaPort0:
                    case MigrateOpcode.AreaPort1:
                    case MigrateOpcode.AreaPort2:
                    case MigrateOpcode.AreaPort3:
                    case MigrateOpcode.AreaPort4:
                    case MigrateOpcode.AreaPort5:
                    case MigrateOpcode.AreaPort6:
                    case MigrateOpcode.AreaPort7:
                    case MigrateOpcode.AreaPort8:
                    case MigrateOpcode.AreaPort9:
                        {
                            // The AreaPort opcodes are consecutive, so AreaPort3 - AreaPort0 gives
                            // player index 3 in the game's player list. The enum order must
                            // therefore stay fixed.
                            var playerno = (int)obj - (int)MigrateOpcode.AreaPort0;
                            // The index is into g.players in game order, not the rotated display
                            // order used by ReseatEffects.
                            var player = new CharacterProxy(g._("players")[playerno]);
                            stack.Push(GameUi.FindCharacterCard(player).PortraitCardArea);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Refreshes every card, then for an Action shows its after text and plays
        /// sound_effect_after.
        /// </summary>
        void ActionAfterEffectDispatcher(PyObject g, PyObject act)
        {
            foreach (var i in GameUi.GetCharacterCards())
            {
                i.RefreshCharacterInfo();
            }
            foreach (var type in PythonClassHierarchy(act))
            {
                switch (type)
                {
                    case "Action":
                        ActionAfterEffect(act);
                        break;
                }
            }
        }

        void ActionAfterEffect(PyObject act)
        {
            ActionEffectString("effect_string", act);
            ActionSoundEffect("sound_effect_after", act);
        }

        /// <summary>
        /// Draws a ray between the positioners that hold the two cards, as set by ReseatEffects. It
        /// is spawned as their sibling at the source position with z -100 and rotated to the
        /// target. Its width tweens to the distance while its alpha tweens, and it is handed to
        /// Utils.DestroyAfter with 2.
        /// </summary>
        public void Ray(Character.CharacterCard from, Character.CharacterCard to)
        {
            if (from == to)
            {
                return;
            }
            var f = from.transform.parent;
            var t = to.transform.parent;
            var ray = NGUITools.AddChild(f.parent.gameObject, RayPrefab);
            ray.transform.localPosition = new Vector3(f.localPosition.x, f.localPosition.y, -100);
            var dir = t.localPosition - f.localPosition;
            // Only x and y count. For example, dir (300, 400) gives a width of 500 and an angle of
            // atan2(400, 300), about 53.13 degrees.
            var dist = Math.Sqrt(dir.x * dir.x + dir.y * dir.y);
            ray.transform.localRotation = Quaternion.Euler(0, 0, (float)(Math.Atan2(dir.y, dir.x) / Math.PI * 180));
            var width = ray.GetComponent<TweenWidth>();
            width.to = (int)dist;
            width.enabled = true;

            var alpha = ray.GetComponent<TweenAlpha>();
            alpha.enabled = true;

            StartCoroutine(Utils.DestroyAfter(ray, 2));
        }
    }
}
