/*
 * Computes a character's weapon range and its offensive and defensive distance modifiers with a
 * Python snippet, then shows them on three labels. The snippet is compiled on the first call and
 * reused afterwards. Each run binds the character as ch in a fresh dictionary and reads back
 * range, offs and defs.
 */
using UnityEngine;

using Python.Runtime;

namespace THBattle.Scene.Game.Character
{
    using Core;

    public class Distances : MonoBehaviour
    {
        public UILabel WeaponRange;
        public UILabel Offensive;
        public UILabel Defensive;
        /// <summary>
        /// The compiled code object is cached here so later calls skip compilation.
        /// </summary>
        PyObject _calc;

        public void Set(CharacterProxy ch)
        {
            using (Accio.WarpGate.WithGIL())
            {
                if (_calc == null)
                {
                    // Range is the smallest range among weapon skills the character actually has,
                    // defaulting to 1. calc sums the increments of owned skills of the given kind,
                    // calling an increment with ch when it is callable.
                    _calc = PythonEngine.Compile(@"# -*- coding: utf-8 -*-

from gamepack.thb.cards.equipment import RedUFOSkill, GreenUFOSkill, WeaponSkill

l = [s.range for s in ch.skills if issubclass(s, WeaponSkill) and ch.has_skill(s)]
range = min(l) if l else 1


def calc(sk):
    rst = 0
    for s in ch.skills:
        if not issubclass(s, sk): continue
        if not ch.has_skill(s): continue
        incr = s.increment
        incr = incr(ch) if callable(incr) else incr
        rst += incr

    return rst

offs = calc(RedUFOSkill)
defs = calc(GreenUFOSkill)
",
                                              PythonEngine.CompileFlags.FileInput,
                                              "<CharacterCard/Distances>");
                }

                // The same fresh dictionary serves as globals and locals, so the snippet's results
                // can be read from it afterwards.
                var vars = new PyDict();
                vars["ch"] = ch.Raw;
                PythonEngine.RunCode(_calc, vars, vars);
                WeaponRange.text = vars["range"].As<int>().ToString();
                var offs = vars["offs"].As<int>();
                var defs = vars["defs"].As<int>();
                // Only positive values are shown. Example: offs 1 shows "-1", defs 2 shows "+2",
                // and 0 hides the label.
                if (offs > 0)
                {
                    Offensive.gameObject.SetActive(true);
                    Offensive.text = "-" + offs;
                }
                else
                {
                    Offensive.gameObject.SetActive(false);
                }
                if (defs > 0)
                {
                    Defensive.gameObject.SetActive(true);
                    Defensive.text = "+" + defs;
                }
                else
                {
                    Defensive.gameObject.SetActive(false);
                }
            }
        }
    }
}
