/*
 * Renders one lobby game row from a GameInfo and acts on clicks. Assigning Game rebuilds the row
 * under the interpreter lock: mode logo and name, one taichi indicator per required player with
 * the first NPlayers lit, then name, number and status text. Python errors are logged and can
 * leave the row partly updated. Clicking joins a waiting game that still has room; otherwise it
 * opens an observe panel under the UI root.
 */
using System.Linq;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Common;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class GameListItem : MonoBehaviour
    {
        public UISprite GameModeSprite;
        public UILabel GameNameLabel;
        public UILabel GameNoLabel;
        public UILabel GameModeNameLabel;
        public UILabel GameStatusLabel;
        public UIGrid PlayerIndicatorGrid;

        public GameObject TaichiPrefab;
        public GameObject ObservePanelPrefab;

        GameInfo _gameInfo;

        public GameInfo Game
        {
            get
            {
                return _gameInfo;
            }
            set
            {
                _gameInfo = value;
                using (Accio.WarpGate.WithGIL()) {
                    try {
                        var game = value.Meta;
                        GameModeSprite.spriteName = game.Logo;
                        GameModeNameLabel.text = game.Name;

                        // Indicators from an earlier assignment are removed first.
                        var indicators = PlayerIndicatorGrid.GetComponentsInChildren<UISprite>().ToArray();
                        foreach (var i in indicators)
                            NGUITools.Destroy(i.gameObject);

                        var max = game.PlayersRequired;
                        var actual = value.NPlayers;
                        // Example: with 4 players required and 2 present, four indicators are
                        // added and the first two are turned on.
                        for (int i = 0; i < max; i++) {
                            var instance = NGUITools.AddChild(PlayerIndicatorGrid.gameObject, TaichiPrefab);
                            if (i < actual)
                                instance.GetComponent<TaichiSprite>().On = true;
                        }

                        PlayerIndicatorGrid.Reposition();

                        GameNameLabel.text = value.Name;
                        GameNoLabel.text = "NO." + value.Id;
                        GameStatusLabel.text = value.Started ? "游戏中" : "等待开始";
                    } catch (Python.Runtime.PythonException ex) {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        void OnClick()
        {
            if (_gameInfo == null) return;
            // A game that has started or is full can only be observed.
            if (_gameInfo.Started || _gameInfo.NPlayers == _gameInfo.Meta.PlayersRequired) {
                var top = GetComponentInParent<UIRoot>().gameObject;
                var instance = NGUITools.AddChild(top, ObservePanelPrefab);
                instance.GetComponent<ObservePanel>().Set(_gameInfo.Id);
            } else {
                Accio.WarpGate.JoinGame(_gameInfo.Id);
            }
        }
    }
}
