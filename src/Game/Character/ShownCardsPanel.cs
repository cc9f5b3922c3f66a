/*
 * Opens a panel of a character's public cards grouped in rows. Inside the GIL, a Python snippet is
 * run with one dict used as both globals and locals, so the `lists` it assigns can be read back.
 * That value holds (row title, cards) pairs for the equips and for each shown-card list. The pairs
 * become CardRowList rows, and depth normalisation is started once the GIL block has ended.
 */
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.Card;
using UnityEngine;

namespace THBattle.Scene.Game.Character
{
    public class ShownCardsPanel : MonoBehaviour
    {
        public CardRowList Rows;

        public void Set(CharacterProxy ch)
        {
            using (Accio.WarpGate.WithGIL())
            {
                var locals = new PyDict();
                locals["ch"] = ch.Raw;
                try
                {
                    PythonEngine.RunString(@"
from gamepack.thb.cards import Card, CardList
lists = [(CardList.ui_meta.lookup[l.type], list(l)) for l in [ch.equips] + list(ch.showncardlists)]
lists = [i for i in lists if i[1]]
", PythonEngine.CompileFlags.FileInput, locals, locals);
                }
                catch (PythonException e)
                {
                    Debug.LogError(e);
                    // Clears Python's pending error state so the failure does not affect later
                    // calls; the rows are left unchanged.
                    Exceptions.Clear();
                    return;
                }
                // Each pair becomes a RowItem: the title string, plus one CardProxy for each
                // Python card object.
                var data = locals["lists"].Select(i => new CardRowList.RowItem() { Name = i[0].As<string>(), Cards = i[1].Select(c => new CardProxy(c)).ToArray() }).ToArray();
                Rows.Set(data);
            }
            StartCoroutine(Utils.NormalizeDepth());
        }
    }
}
