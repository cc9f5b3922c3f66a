/*
 * Drives one player's seat panel. It shows name, avatar, health, equipment, tags, distances, hand
 * count, dead marker, dropped or fled indicators, a turn countdown and queued sound effects.
 * Player and Character setters store their value and immediately refresh the matching part of the
 * display. Character data is read from Python objects while the GIL is held. Four flags (Selected,
 * Disabled, CurrentTurn, InAction) each trigger UpdateState, which picks a single visual state by
 * fixed priority.
 */
using System;
using System.Linq;
using System.Globalization;

using UnityEngine;

using Python.Runtime;

namespace THBattle.Scene.Game.Character
{
    using Core;
    using Card;
    using InputHandler;
    using Common;

    public class CharacterCard : MonoBehaviour
    {
        public GameObject CharacterContent;
        public UISprite AvatarSprite;
        public GameObject FleedIndicator;
        public GameObject DroppedIndicator;
        public UILabel NumCards;
        public UILabel PlayerName;
        public HealthBar HealthBar;
        public Equips Equips;
        public IdentityButton Identity;
        public Tags Tags;
        public Distances Distances;
        public CardArea PortraitCardArea;
        public UISprite Background;
        public SEQueue SEQueue;
        public GameObject Dark;
        public GameObject Selector;
        public GameObject MissSprite;
        public TimeoutCountDown ProgressBar;
        /// <summary>
        /// _playerInfo backs Player, and _characterProxy backs Character.
        /// </summary>
        PlayerInfo _playerInfo;
        CharacterProxy _characterProxy;

        bool _selected;
        bool _disabled;
        bool _currentTurn;
        bool _inAction;

        void Start()
        {
            // Character content stays hidden until a character is assigned.
            CharacterContent.SetActive(false);
        }

        public PlayerInfo Player
        {
            get { return _playerInfo; }

            set
            {
                _playerInfo = value;
                RefreshPlayerInfo();
            }
        }

        /// <summary>
        /// Holds a raw Python player object for callers; nothing in this class reads it.
        /// </summary>
        public PyObject PlayerObj { get; set; }

        public CharacterProxy Character
        {
            get { return _characterProxy; }

            set
            {
                _characterProxy = value;
                RefreshCharacterInfo();
            }
        }

        public void RefreshPlayerInfo()
        {
            // With no player info, nothing is updated.
            if (_playerInfo == null)
                return;

            // The account username is shown only while no character is assigned.
            if (_characterProxy == null && PlayerName != null)
                PlayerName.text = _playerInfo.Account.Username;

            // Dropped and Fled each turn on only their own indicator. Any other state hides both.
            // Each indicator is optional and skipped when unset.
            switch (_playerInfo.State)
            {
                case PlayerState.Dropped:
                    if (DroppedIndicator != null)
                        DroppedIndicator.SetActive(true);
                    break;
                case PlayerState.Fleed:
                    if (FleedIndicator != null)
                        FleedIndicator.SetActive(true);
                    break;
                default:
                    if (DroppedIndicator != null)
                        DroppedIndicator.SetActive(false);
                    if (FleedIndicator != null)
                        FleedIndicator.SetActive(false);
                    break;
            }
        }

        public void RefreshCharacterInfo()
        {
            // Clearing the character hides the whole content block.
            if (_characterProxy == null)
            {
                CharacterContent.SetActive(false);
                return;
            }

            CharacterContent.SetActive(true);
            // All Python attribute reads below happen inside this GIL scope.
            using (Accio.WarpGate.WithGIL())
            {
                HealthBar.Set(_characterProxy.Life);
                // Each raw equipment object is wrapped in a CardProxy before being passed to
                // Equips.
                Equips.Set(_characterProxy.Raw._("equips").Select(c => new CardProxy(c)).ToArray());
                UpdateTags();

                if (Distances != null)
                    Distances.Set(_characterProxy);

                var numcards = _characterProxy.Raw._("cards").Length();
                var shown = _characterProxy.Raw._("showncards").Length();
                // When some cards are shown, the label gives the shown count in yellow over the
                // total. Example: 2 shown and 3 hidden give "[ffff00]2[-]/5", and with none shown
                // it is just "3".
                if (NumCards != null)
                    NumCards.text = shown > 0
                                        ? string.Format("[ffff00]{0}[-]/{1}", shown, numcards + shown)
                                        : numcards.ToString(CultureInfo.InvariantCulture);
                AvatarSprite.spriteName = _characterProxy.PortraitImage;
                // The miss sprite follows the Python "dead" flag.
                MissSprite.SetActive(_characterProxy.Raw._("dead").As<bool>());
            }
        }

        public void UpdateTags()
        {
            if (_characterProxy != null)
                Tags.Set(_characterProxy);
        }

        /// <summary>
        /// Does nothing when the panel has no progress bar. On expiry the bar hides itself before
        /// the optional notify callback runs.
        /// </summary>
        public void StartCountDown(int seconds, Action notify = null)
        {
            if (ProgressBar == null)
                return;
            ProgressBar.gameObject.SetActive(true);
            ProgressBar.StartCountDown(seconds,
                                       () =>
                                       {
                                           ProgressBar.gameObject.SetActive(false);
                                           if (notify != null) notify();
                                       });
        }

        public void StopCountDown()
        {
            if (ProgressBar == null)
                return;
            ProgressBar.gameObject.SetActive(false);
            ProgressBar.StopCountDown();
        }

        /// <summary>
        /// The checks run in priority order: disabled, then selected, then current turn, then in
        /// action, then idle. Disabled only darkens the card and leaves the background as it was.
        /// Selected sets the red frame without stopping any running blink.
        /// </summary>
        void UpdateState()
        {
            if (_disabled)
            {
                Dark.SetActive(true);
                return;
            }

            Dark.SetActive(false);

            if (_selected)
            {
                Background.spriteName = "squareshadow-red";
                return;
            }

            if (_currentTurn)
            {
                Background.spriteName = "squareshadow-green";
                // The blink is stopped and the tint reset so that a card whose turn begins while
                // blinking shows solid.
                GetComponent<Animation>().Stop("Blink");
                GetComponent<UISprite>().color = new Color(1, 1, 1, 1);
                return;
            }

            if (_inAction)
            {
                Background.spriteName = "squareshadow-yellow";
                // Blend lets the blink animation fade in instead of starting abruptly.
                GetComponent<Animation>().Blend("Blink");
                return;
            }

            GetComponent<Animation>().Stop("Blink");
            GetComponent<UISprite>().color = new Color(1, 1, 1, 1);
            Background.spriteName = "squareshadow-gray";
        }

        public void QueueSoundEffect(AudioClip clip)
        {
            SEQueue.PlayQueued(clip);
        }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                UpdateState();
            }
        }

        public bool Disabled
        {
            get { return _disabled; }
            set
            {
                _disabled = value;
                UpdateState();
            }
        }

        public bool CurrentTurn
        {
            get { return _currentTurn; }
            set
            {
                _currentTurn = value;
                UpdateState();
            }
        }

        public bool InAction
        {
            get { return _inAction; }
            set
            {
                _inAction = value;
                UpdateState();
            }
        }

        /// <summary>
        /// This reflects whether the selector object is active.
        /// </summary>
        public bool CanSelect
        {
            get { return Selector.activeSelf; }
            set
            {
                Selector.SetActive(value);
                // Making the card unselectable also clears its selection, while making it
                // selectable keeps the current value.
                _selected = value && _selected;
                UpdateState();
            }
        }
    }
}
