/*
 * Dialog for creating a room. Start fills the room name with the account username plus a suffix
 * and adds one selector per game mode from the gamepack module's gamemodes. OnConfirm sends the
 * chosen mode's class name, the room name and the invite-only flag to WarpGate, then destroys the
 * dialog.
 */
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class CreateGameDialog : MonoBehaviour
    {
        public UIInput RoomNameInput;
        public UIToggle InviteOnly;
        public UIGrid SelectorContainer;
        public GameObject SelectorPrefab;

        void Start()
        {
            using (WarpGate.WithGIL()) {
                var account = WarpGate.GetAccount();
                RoomNameInput.value = account.Username + "的游戏";
                var modules = new PyList(PythonEngine.ImportModule("gamepack").attr("gamemodes").InvokeMethod("values"));
                foreach (var meta in modules.Select(i => new GameWrapper(i))) {
                    var instance = NGUITools.AddChild(SelectorContainer.gameObject, SelectorPrefab);
                    instance.GetComponent<GameModeSelector>().Game = meta;
                }
            }
            StartCoroutine(Utils.NormalizeDepth());
        }

        public void OnConfirm()
        {
            // The chosen mode is the first selector whose UIToggle is on.
            var gamemode = SelectorContainer.GetComponentsInChildren<GameModeSelector>().First(i => i.GetComponent<UIToggle>().value).Game.ClassName;
            WarpGate.CreateGame(gamemode, RoomNameInput.value, InviteOnly.value);
            NGUITools.Destroy(gameObject);
        }
    }
}
