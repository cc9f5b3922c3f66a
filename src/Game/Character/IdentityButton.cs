/*
 * Shows the identity badge on a character card. A hidden identity can be guessed by clicking,
 * which cycles through the game's identity list. Once the identity is known, clicking no longer
 * changes it. OnGameEvent records the game object and, on the first action_after, loads the
 * identity list and the RevealIdentity class through Init. After that, a RevealIdentity action or
 * a non-"hidden" result from lookup_identity in Update pins the real identity. Every change goes
 * through SetCurrent, which updates the sprite and label, replays the fade and, once the button
 * has been clicked, schedules the auto-hide.
 */
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class IdentityButton : MonoBehaviour
    {
        public UILabel IdentityLabel;
        public UISprite Sprite;
        public CharacterCard Card;
        public bool AutoHide;

        PyObject _revealIdentityClass;

        struct Identity
        {
            /// <summary>
            /// Matched against _current and used to build the sprite name "identity-" + Name.
            /// </summary>
            public string Name;
            /// <summary>
            /// Text shown in IdentityLabel.
            /// </summary>
            public string Display;
        }

        void OnGameEvent(GameEvent ev)
        {
            // Update does nothing until this first event has supplied the game object.
            if (_g == null)
                _g = ev.Game;
            switch (ev.EventName)
            {
                case "action_after":
                    using (Accio.WarpGate.WithGIL())
                    {
                        // Init runs only once, when the RevealIdentity class has not been cached
                        // yet.
                        if (_revealIdentityClass == null)
                            Init(ev.Game);
                        if (ev.Arg.IsInstance(_revealIdentityClass))
                        {
                            var m = PythonEngine.ImportModule("gamepack.thb.unityhelpers.game");
                            var tr = m.InvokeMethod("get_revealed_identity_def", ev.Game, ev.Arg, Card.PlayerObj, Card.Character == null ? PyConstants.None : Card.Character.Raw);
                            // A falsy result means the revealed identity is not shown on this
                            // card; otherwise it is a (name, display) pair.
                            if (tr.IsTrue())
                            {
                                _pinned = true;
                                var ident = new Identity() { Name = tr[0].As<string>(), Display = tr[1].As<string>() };
                                SetCurrent(ident);
                            }
                        }
                    }
                    break;
            }
        }

        void Init(PyObject g)
        {
            var m = PythonEngine.ImportModule("gamepack.thb.unityhelpers.game");
            var ids = m.InvokeMethod("get_identity_def", g);
            // Python returns a sequence of (name, display) pairs; each one is copied into the
            // struct array.
            _identityDefinitions = new Identity[ids.Length()];
            for (var i = 0; i != ids.Length(); ++i)
            {
                var id = ids[i];
                _identityDefinitions[i].Name = id[0].As<string>();
                _identityDefinitions[i].Display = id[1].As<string>();
            }
            _revealIdentityClass = PythonEngine.ImportModule("gamepack.thb.actions")._("RevealIdentity");
            // Starts on the first definition, so _current always names an entry once the
            // definitions exist, as OnClick's First lookup requires.
            SetCurrent(_identityDefinitions[0]);
        }

        Identity[] _identityDefinitions;
        string _current;
        bool _pinned;
        bool _clicked;
        PyObject _g;

        public void Update()
        {
            // Polled every frame, but only after both the character and the game are known.
            if (Card.Character == null)
                return;
            if (_g == null)
                return;
            using (Accio.WarpGate.WithGIL())
            {
                var m = PythonEngine.ImportModule("gamepack.thb.unityhelpers.game");
                var tr = m.InvokeMethod("lookup_identity", _g, Card.Character.Raw);
                if (!tr.IsTrue())
                    return;
                var ident = new Identity() { Name = tr[0].As<string>(), Display = tr[1].As<string>() };
                // Only a real identity pins the badge; "hidden" leaves the player free to keep
                // cycling guesses.
                if (ident.Name != "hidden")
                {
                    _pinned = true;
                    SetCurrent(ident);
                }
            }
        }

        void SetCurrent(Identity id)
        {
            _current = id.Name;
            Sprite.spriteName = "identity-" + id.Name;
            IdentityLabel.text = id.Display;
            // Stopping and then blending the fade animation restarts it on every change, and the
            // tween brings alpha back to full over 0.1 s.
            GetComponent<Animation>().Stop();
            GetComponent<Animation>().Blend("IdentityLabelFade");
            TweenAlpha.Begin(gameObject, 0.1f, 1f);
            if (AutoHide && _clicked)
            {
                // Cancelling first means only the latest change's 2 s timer fires, so quick clicks
                // do not hide the badge early.
                CancelInvoke("_AutoHide");
                Invoke("_AutoHide", 2f);
            }
        }

        void _AutoHide()
        {
            // Fades to nearly zero alpha over 0.6 s; a later SetCurrent tweens it back to 1.
            TweenAlpha.Begin(gameObject, 0.6f, 0.002f);
        }

        void OnClick()
        {
            // Clicks before Init has run are ignored.
            if (_identityDefinitions == null)
                return;
            _clicked = true;
            var current = _identityDefinitions.First(i => i.Name == _current);
            // Once pinned, a click only replays the display of the known identity and restarts the
            // auto-hide timer.
            if (_pinned)
            {
                SetCurrent(current);
                return;
            }
            // Doubling the list makes the step after the last entry wrap around: with [a, b, c]
            // and current c, the sequence skips to c, a, b, c, and the next item after c is a.
            var next = _identityDefinitions.Concat(_identityDefinitions)
                .SkipWhile(id => id.Name != _current).Skip(1).First();
            SetCurrent(next);
        }
    }
}
