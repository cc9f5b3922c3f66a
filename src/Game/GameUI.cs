/*
 * Drives the table view of a running game: OnSystemEvent seats players onto the CharacterCard
 * under each GcpPositioners entry, keeps their info fresh, and leaves the scene when a game ends
 * or crashes, while OnGameEvent swaps characters and refreshes cards. It also holds the local
 * player's current selection: skills in SkillSelector, hand cards in HandCardArea, chosen
 * characters in _selectedCharacters and named action parameters in _params, which is touched under
 * the Python GIL. Character clicks and SetSelectedCharacters only take effect between
 * BeginSelectCharacters and EndSelectCharacters, and selection changes are announced through
 * OnSelectionChange.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Character;
using THBattle.Scene.Game.OperationZone;
using THBattle.Scene.Game.Card;


namespace THBattle.Scene.Game {
    [RequireComponent(typeof(CoreEventWatcher))]
    public partial class GameUI : MonoBehaviour {
        /// <summary>
        /// NotifySelectionChange raises this at the end of the frame, while OnCharacterCardClick
        /// raises it at once.
        /// </summary>
        public event System.Action OnSelectionChange;

        public HandCardArea HandCardArea;
        public SkillSelector SkillSelector;
        public CommonButtons CommonButtons;

        /// <summary>
        /// One transform per seat; the CharacterCard sits on its first child, and after
        /// UpdatePlayerInfo index 0 is the local player's seat.
        /// </summary>
        public Transform[] GcpPositioners;

        /// <summary>
        /// True only between BeginSelectCharacters and EndSelectCharacters; OnCharacterCardClick
        /// and SetSelectedCharacters do nothing while it is false.
        /// </summary>
        bool _selectingCharacters;
        List<CharacterProxy> _selectedCharacters;

        /// <summary>
        /// Values may be Python objects, so the dictionary is created and changed while holding the
        /// GIL; SetActionParam recreates it if it is null.
        /// </summary>
        Dictionary<string, object> _params;

        void Start()
        {
            _selectedCharacters = new List<CharacterProxy>();
            using (Accio.WarpGate.WithGIL()) {
                _params = new Dictionary<string, object>();
            }
        }

        public void NotifySelectionChange()
        {
            StartCoroutine(_NotifySelectionChange());
        }

        /// <summary>
        /// Every call starts its own coroutine, so several calls in one frame raise the event that
        /// many times, each after the frame's rendering.
        /// </summary>
        IEnumerator _NotifySelectionChange()
        {
            yield return new WaitForEndOfFrame();
            if (OnSelectionChange != null)
                OnSelectionChange();
        }

        void OnSkillButtonClick(SkillButton btn)
        {
            NotifySelectionChange();
        }

        void OnCardClick(CardSprite cs)
        {
            NotifySelectionChange();
        }

        public void UpdatePlayerInfo(PlayerInfo[] playerInfo, PyObject[] playerList, PyObject me)
        {
            // The local player is found by the userid in me's account and matched against each
            // PlayerInfo's account.
            int uid = me["account"]["userid"].As<int>();

            int myIndex = System.Array.FindIndex(playerInfo, p => p.Account.UserId == uid);

            var length = playerInfo.Length;
            var cards = GcpPositioners.Select(i => i.GetChild(0).GetComponent<CharacterCard>()).ToArray();

            // Rotates seats so the local player lands on card 0 and the rest follow in list order,
            // wrapping round: with four players and myIndex 2, cards 0 to 3 get players 2, 3, 0,
            // 1.
            for (int i = 0, j=myIndex; i < playerInfo.Length; ++i, j = (j+1)%length) {
                cards[i].Player = playerInfo[j];
            }

            using (Accio.WarpGate.WithGIL()) {
                // The Python player objects follow the same rotation, so playerList must be
                // index-aligned with playerInfo.
                for (int i = 0, j = myIndex; i < playerInfo.Length; ++i, j = (j + 1) % length) {
                    cards[i].PlayerObj = playerList[j];
                }
            }
        }

        void UpdatePlayerState(PlayerInfo[] playerInfo)
        {
            var cards = GcpPositioners.Select(
                    i => i.GetChild(0).GetComponent<CharacterCard>()
                ).ToArray();
            // Returns early while card 0 has no player, that is before game_started has seated
            // anyone.
            if (cards[0].Player == null) return;
            foreach(var pi in playerInfo) {
                // Each fresh PlayerInfo replaces the one on the card holding the same userid.
                cards.First(i => i.Player.Account.UserId == pi.Account.UserId).Player = pi;
            }
        }

        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName) {
            case "player_change":
                UpdatePlayerState(ev.Arg.Select(p => PlayerInfo.Parse(p)).ToArray());
                break;

            case "game_started":
                // Arg[0] is the game, Arg[2] the player infos and Arg[3] the Python player list
                // aligned with them; Ignite runs only after seating, inside the same GIL block.
                PyObject g = ev.Arg[0];
                var playerInfo = ev.Arg[2].Select(p => PlayerInfo.Parse(p)).ToArray();
                using (Accio.WarpGate.WithGIL()) {
                    UpdatePlayerInfo(playerInfo, ev.Arg[3].ToArray(), g["me"]);
                    Accio.WarpGate.Ignite(g);
                }
                break;

            case "end_game":
                Accio.WarpGate.Cork();
                // Cork comes before the switch to the scene named after the game's class name plus
                // Room.
                Application.LoadLevel(new GameWrapper(ev.Arg).ClassName + "Room");
                break;

            case "game_crashed":
                string bug_msg =
                "游戏逻辑已经崩溃，请退出房间！\n" +
                "这是不正常的状态，你可以报告bug。\n" +
                "游戏ID：" + ev.Arg["gameid"].Repr();
                // The player must acknowledge the crash before the scene switches back to the
                // lobby; corking now keeps the lobby's events, sent meanwhile, for it.
                Accio.WarpGate.Cork();
                Accio.MessageBox.Show(bug_msg, "OK", (result) =>
                {
                Application.LoadLevel("Lobby");
                });
                break;
            }
        }

        public CharacterCard FindCharacterCard(CharacterProxy c)
        {
            int uid = c.PlayerAccount.UserId;
            return FindCharacterCard(uid);
        }

        public CharacterCard FindCharacterCard(int uid)
        {
            // Returns null when no card holds a player with that userid.
            return GetCharacterCards().FirstOrDefault(p => p.Player.Account.UserId == uid);
        }

        public IEnumerable<CharacterCard> GetCharacterCards()
        {
            return GcpPositioners.Select(i => i.GetChild(0).GetComponent<CharacterCard>());
        }

        void OnGameEvent(GameEvent ev)
        {
            switch (ev.EventName) {
            case "switch_character": {
                // Arg[1] is the new character; a card is looked up by that character's player
                // userid and left unchanged if none matches.
                var c = new CharacterProxy(ev.Arg[1]);
                var card = FindCharacterCard(c);
                if (card != null)
                    card.Character = c;
                break;
            }
            case "action_after":
                // After each action every card re-reads its character info.
                foreach (var card in GetCharacterCards()) {
                    card.RefreshCharacterInfo();
                }
                break;
            }
        }
    }

    // GameUI.InputState
    partial class GameUI {
        public void RefreshInputState(PyObject g)
        {
            SkillSelector.Refresh(g);
        }
        /// <summary>
        /// Clears skills, hand cards and action parameters, but not _selectedCharacters, which only
        /// EndSelectCharacters or SetSelectedCharacters reset.
        /// </summary>
        public void ClearSelection()
        {
            SkillSelector.ClearSelection();
            HandCardArea.ClearSelection();
            using (Accio.WarpGate.WithGIL()) {
                if (_params != null)
                    _params.Clear();
            }
        }
        public CardProxy[] GetSelectedSkills()
        {
            return SkillSelector.GetSelectedSkills();
        }
        public CardProxy[] GetSelectedCards()
        {
            return HandCardArea.GetSelectedCards().ToArray();
        }
        public CharacterProxy[] GetSelectedCharacters()
        {
            return _selectedCharacters.ToArray();
        }
    }

    // GameUI.CharacterSelection
    partial class GameUI {
        /// <summary>
        /// Cards whose player userid appears in disables become unselectable, disabled, deselected
        /// and removed from the selection; all others become selectable while keeping any existing
        /// selection. An empty array enables every card.
        /// </summary>
        public void BeginSelectCharacters(CharacterProxy[] disables)
        {
            _selectingCharacters = true;
            foreach (var card in GetCharacterCards()) {
                var enabled = disables.FirstOrDefault(
                    i => i.PlayerAccount.UserId == card.Player.Account.UserId) == null;

                card.CanSelect = enabled;
                if (enabled == false) {
                    card.Selected = false;
                    _selectedCharacters.Remove(card.Character);
                }
                card.Disabled = !enabled;
            }
        }

        /// <summary>
        /// Card Selected flags are not reset here, only the list and the selectable and disabled
        /// flags.
        /// </summary>
        public void EndSelectCharacters()
        {
            _selectingCharacters = false;
            _selectedCharacters.Clear();
            foreach (var card in GetCharacterCards()) {
                card.CanSelect = card.Disabled = false;
            }
        }

        /// <summary>
        /// Marks exactly the cards whose userid appears in characters and replaces the list with a
        /// copy of the array; it does not raise OnSelectionChange.
        /// </summary>
        public void SetSelectedCharacters(CharacterProxy[] characters)
        {
            if (!_selectingCharacters) return;
            foreach (var card in GetCharacterCards()) {
                card.Selected = characters.FirstOrDefault(
                    i => i.PlayerAccount.UserId == card.Player.Account.UserId) != null;
            }
            _selectedCharacters = characters.ToList();
        }

        public void SetActionParam(string key, object v)
        {
            using (Accio.WarpGate.WithGIL()) {
                if (_params == null)
                    _params = new Dictionary<string, object>();
                // A null value is stored under the key rather than removing it.
                _params[key] = v;
            }
            NotifySelectionChange();
        }

        public Dictionary<string, object> GetActionParams()
        {
            // Returns the live dictionary, so callers see later changes, including ClearSelection.
            return _params;
        }

        public void OnCharacterCardClick(CharacterCard p)
        {
            if (!_selectingCharacters) return;

            // The assignment flips Selected and the if tests the new value: a newly selected card
            // adds its character, a deselected one removes it.
            if (p.Selected = !p.Selected) {
                _selectedCharacters.Add(p.Character);
            } else {
                _selectedCharacters.Remove(p.Character);
            }
            if (OnSelectionChange != null)
                OnSelectionChange();
        }
    }
}
