/*
 * Runs the on-screen effect for a pindian action between a source and a target. Set shows the
 * names and stores the action. After the end of the frame, both card sprites are brought forward
 * and hidden. Game events then show each card when its owner chooses it, refresh both cards when
 * they are revealed, and, when the stored action finishes, grey out the loser's card. The object
 * destroys itself 2 s later.
 */
using System.Collections;
using Python.Runtime;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game.Effects
{
    [RequireComponent(typeof(CoreEventWatcher))]
    public class PindianEffect : MonoBehaviour
    {
        public GameObject Container;
        public UILabel SourceName;
        public UILabel TargetName;
        public CardSprite SourceCard;
        public CardSprite TargetCard;

        /// <summary>
        /// Null until Set is called; all game events are ignored before that.
        /// </summary>
        PyObject _action;

        public void Set(PyObject pindianAction)
        {
            Container.SetActive(true);
            using (Accio.WarpGate.WithGIL())
            {
                SourceName.text = pindianAction._("source")._("ui_meta")._("char_name").As<string>();
                TargetName.text = pindianAction._("target")._("ui_meta")._("char_name").As<string>();
            }
            _action = pindianAction;
            StartCoroutine(BringForward());
        }

        IEnumerator BringForward()
        {
            // Waiting one frame lets the widgets from Set settle before their depth is raised.
            yield return new WaitForEndOfFrame();
            NGUITools.BringForward(SourceCard.gameObject);
            NGUITools.BringForward(TargetCard.gameObject);
            SourceCard.gameObject.SetActive(false);
            TargetCard.gameObject.SetActive(false);
        }

        void OnGameEvent(THBattle.Core.GameEvent ev)
        {
            if (_action == null)
                return;
            switch (ev.EventName)
            {
                case "action_after":
                    // Compares Python object handles, so only the exact action passed to Set ends
                    // this effect.
                    if (ev.Arg.Handle != _action.Handle) return;
                    // On success the target's card is greyed, otherwise the source's.
                    if (_action._("succeeded").IsTrue())
                        TargetCard.Gray = true;
                    else
                        SourceCard.Gray = true;
                    SourceCard.UpdateCardInfo();
                    TargetCard.UpdateCardInfo();
                    Invoke("Cleanup", 2);
                    break;
                case "pindian_card_revealed":
                    SourceCard.UpdateCardInfo();
                    TargetCard.UpdateCardInfo();
                    break;
                case "pindian_card_chosen":
                    // Arg is a (character, card) pair; any character other than the source is
                    // shown on the target's sprite.
                    var c = ev.Arg[0];
                    var card = ev.Arg[1];
                    var spr = c.Handle == _action._("source").Handle ? SourceCard : TargetCard;
                    spr.gameObject.SetActive(true);
                    spr.Card = new THBattle.Core.CardProxy(card);
                    break;
            }

        }

        void Cleanup()
        {
            NGUITools.Destroy(gameObject);
        }
    }
}
