/*
 * Builds one button per displayable skill of the local player and splits them between an active
 * column and a passive column. It also tracks which skill buttons the user has toggled on. Refresh
 * takes the interpreter lock itself, wipes both columns and the selection, rebuilds the buttons
 * from the game object's player skills, and asks each skill's UI meta whether it is clickable.
 * Button clicks arrive through OnSkillButtonClick, which copies each button's Selected flag into
 * the selection list and forwards the event to the parent. GetSelectedSkills and ClearSelection
 * read and reset that list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using THBattle.Scene.Game.InputHandler;
using UnityEngine;

namespace THBattle.Scene.Game.OperationZone
{
    public class SkillSelector : MonoBehaviour
    {
        public UIWidget Active;
        public UIWidget Passive;
        public GameUI GameUi;
        public GameInput GameInput;
        public GameObject SkillButtonPrefab;

        /// <summary>
        /// Skills whose buttons are toggled on, in click order. The list is created in Start, so it
        /// is null until Start has run.
        /// </summary>
        List<CardProxy> _selected;

        void Start()
        {
            _selected = new List<CardProxy>();
        }

        /// <summary>
        /// Stacks widgets bottom to top in equal full-width strips of their parent. Each strip is
        /// at least 1/overflow tall: with overflow 4 and two widgets each strip is 0.5, while five
        /// widgets get 0.25 each and the fifth starts at 1.0, at the parent's top. Overflow 0 means
        /// a plain 1/n.
        /// </summary>
        static void UniformFillVertical(List<UIRect> widgets, int overflow = 0)
        {
            var n = widgets.Count;
            var thick = Math.Max(1f / n, 1f / (overflow == 0 ? n : overflow));
            for (int i = 0; i < n; i++) {
                var w = widgets[i];
                var parent = w.transform.parent;
                w.leftAnchor.Set(parent, 0, 0);
                w.rightAnchor.Set(parent, 1, 0);
                w.bottomAnchor.Set(parent, thick * i, 0);
                w.topAnchor.Set(parent, thick * (i + 1), 1);
            }
        }

        public void Refresh(PyObject g)
        {
            using (Accio.WarpGate.WithGIL()) {
                // A player without a skills attribute yields an empty list, so Refresh then only
                // clears.
                var skills = PyList.AsList(g.attr("me").attr("skills", new PyList())).Select(s => new CardProxy(s)).ToArray();
                _selected.Clear();
                var allChildren = Active.transform.Cast<Transform>().Concat(Passive.transform.Cast<Transform>()).ToArray();
                // Old buttons in both columns are destroyed first, so the rebuilt set never mixes
                // with stale ones.
                foreach (var i in allChildren) NGUITools.Destroy(i.gameObject);
                if (skills.Length == 0) return;
                var passives = skills.Where(s => s.SkillCategory.Contains("passive")).ToArray();
                var activeWidgets = new List<UIRect>();
                var passiveWidgets = new List<UIRect>();
                foreach (var skill in skills) {
                    if (skill.NoDisplay) continue;
                    // A skill is passive when its category contains "passive"; every other skill
                    // goes to the active column.
                    var isPassive = passives.Contains(skill);
                    var parent = isPassive ? Passive.gameObject : Active.gameObject;
                    var targetWidget = isPassive ? passiveWidgets : activeWidgets;
                    var child = NGUITools.AddChild(parent, SkillButtonPrefab);
                    var skillButton = child.GetComponent<SkillButton>();
                    skillButton.Skill = skill;
                    skillButton.GameUi = GameUi;
                    skillButton.GameInput = GameInput;
                    targetWidget.Add(child.GetComponent<UIRect>());
                }
                // The moved buttons are still sized by the passive four-slot layout below.
                if (activeWidgets.Count == 0) { // 所有技能都是被动技的情况
                    foreach (var i in passiveWidgets) {
                        i.transform.parent = Active.transform;
                        NGUITools.MarkParentAsChanged(i.gameObject);
                    }
                }
                UniformFillVertical(passiveWidgets, 4);
                UniformFillVertical(activeWidgets, 3);
                foreach (var w in passiveWidgets.Concat(activeWidgets)) {
                    var skillButton = w.GetComponent<SkillButton>();
                    skillButton.Selected = false;
                    skillButton.Disabled = skillButton.Skill.Raw.attr("ui_meta").InvokeMethod("clickable", g).IsTrue();
                }
            }
        }

        void OnSkillButtonClick(SkillButton btn)
        {
            // Reads the button's current Selected flag: true appends the skill, false removes one
            // matching entry.
            if (btn.Selected)
                _selected.Add(btn.Skill);
            else
                _selected.Remove(btn.Skill);
            // Forwarded upward so handlers above this selector also see every click.
            GameUIEventSink.Propagate(transform.parent, "OnSkillButtonClick", btn);
        }

        public CardProxy[] GetSelectedSkills()
        {
            // Returns a copy, so callers cannot change the internal list.
            return _selected.ToArray();
        }

        public void ClearSelection()
        {
            _selected.Clear();
            // Only buttons under the active column are unflagged, although the whole list is
            // emptied.
            foreach (var i in Active.GetComponentsInChildren<SkillButton>())
                i.Selected = false;
            // 被动技能不会被清空选择
        }
    }
}
