/*
 * Removes its own GameObject as soon as it starts, then has the enclosing CardArea, if any, re-lay
 * out its cards.
 */
using UnityEngine;

namespace THBattle.Scene.Game.Card
{
    public class CardDestroyer : MonoBehaviour
    {
        void Start()
        {
            // The enclosing area is looked up first so that it can be asked to reposition once
            // this object is scheduled for destruction.
            var cardarea = GetComponentInParent<CardArea>();
            Destroy(gameObject);
            if (cardarea != null)
                cardarea.Reposition();
        }
    }
}
