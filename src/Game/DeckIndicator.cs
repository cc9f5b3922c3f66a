/*
 * Keeps a label showing the number of cards left in the deck, updated after every action.
 */
using System.Globalization;
using static Accio;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Game
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class DeckIndicator : MonoBehaviour
    {
        public UILabel Label;

        void OnGameEvent(GameEvent ev)
        {
            switch (ev.EventName)
            {
                case "action_after":
                    using (Accio.WarpGate.WithGIL())
                    {
                        // Reads game.deck.cards under the GIL and formats the count with the
                        // invariant culture, so digits do not depend on the system locale.
                        Label.text = ev.Game.@_("deck").@_("cards").Length().ToString(CultureInfo.InvariantCulture);
                    }
                    break;
            }
        }
    }
}
