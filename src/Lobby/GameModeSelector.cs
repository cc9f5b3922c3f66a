/*
 * Holds a GameWrapper for the create-game dialog and sets the attached sprite to its logo on every
 * assignment.
 */
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class GameModeSelector : MonoBehaviour
    {
        GameWrapper _meta;

        public GameWrapper Game
        {
            get { return _meta; }
            set
            {
                _meta = value;
                GetComponent<UISprite>().spriteName = value.Logo;
            }
        }
    }
}
