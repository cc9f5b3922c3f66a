/*
 * Wraps a Python card object so Unity code can read its game attributes and its ui_meta display
 * data as typed C# values. Each property reads live from Python on every access and takes the GIL
 * through WarpGate only for that read, so nothing is cached and values follow the Python side. Two
 * proxies are equal when they wrap the same Python object.
 */
namespace THBattle.Core {
    using static Accio;
    using Python.Runtime;
    using UnityEngine;
    using System;
    using System.Linq;

    public class CardProxy : IEquatable<CardProxy> {
        private PyObject _card;
        public CardProxy(PyObject card) {
            this._card = card;
        }

        public PyObject Raw { get { return this._card; } }

        private T _get<T>(string attr) {
            using (WarpGate.WithGIL()) {
                return this._card._(attr).As<T>();
            }
        }

        /// <summary>
        /// Converts with AsRecursive and casts the result; the list-valued attributes arrive this
        /// way as object arrays.
        /// </summary>
        private T _getR<T>(string attr) {
            using (WarpGate.WithGIL()) {
                return (T)this._card._(attr).AsRecursive();
            }
        }

        /// <summary>
        /// Passes None as the fallback and compares the result's handle with the None singleton, so
        /// only a None result returns def, while falsy values such as 0 or False are still
        /// converted.
        /// </summary>
        private T _get<T>(string attr, T def) {
            using (WarpGate.WithGIL()) {
                var r = this._card._(attr, PyConstants.None);
                return r.Handle == PyConstants.None.Handle ? def : r.As<T>();
            }
        }

        /// <summary>
        /// Same as _get but reads from the card's ui_meta object, which holds the display data such
        /// as name, image and description.
        /// </summary>
        private T _getm<T>(string attr) {
            using (WarpGate.WithGIL()) {
                return this._card._("ui_meta")._(attr).As<T>();
            }
        }

        private T _getm<T>(string attr, T def) {
            using (WarpGate.WithGIL()) {
                var r = this._card._("ui_meta")._(attr, PyConstants.None);
                return r.Handle == PyConstants.None.Handle ? def : r.As<T>();
            }
        }

        public CardSuit Suit { get { return (CardSuit)this._get<int>("suit"); } }
        public int Rank { get { return this._get<int>("number"); } }
        public CardSuit Color { get { return (CardSuit)this._get<int>("color"); } }
        public string ClassName {
            get {
                using (WarpGate.WithGIL()) {
                    return this._card._("__class__")._("__name__").As<string>();
                }
            }
        }

        // UI Meta
        public string Description { get { return this._getm<string>("description"); } }
        public int SyncId { get { return this._get<int>("syncid"); } }
        public string CardUsage { get { return this._get<string>("card_usage"); } }
        /// <summary>
        /// Every element is cast to string, so a non-string entry throws InvalidCastException.
        /// </summary>
        public string[] Category { get { return this._getR<object[]>("category").Cast<string>().ToArray(); } }
        public int Distance { get { return this._get<int>("distance"); } }
        public string EquipmentCategory { get { return this._get<string>("equipment_category"); } }
        public bool GroupEffect { get { return this._get<bool>("group_effect", false); } }
        public bool NoDrop { get { return this._get<bool>("no_drop"); } }
        public string[] SkillCategory { get { return this._getR<object[]>("skill_category").Cast<string>().ToArray(); } }
        public string Usage { get { return this._get<string>("usage"); } }
        public string Image { get { return this._getm<string>("image"); } }
        public string Name { get { return this._getm<string>("name"); } }
        public bool NoDisplay { get { return this._getm<bool>("no_display", false);} }
        public string ParamsUi { get { return this._getm<string>("params_ui", null); } }

        /// <summary>
        /// Compares handles, so two proxies are equal only if they wrap the same Python object,
        /// whatever the card contents.
        /// </summary>
        public bool Equals(CardProxy other) {
            return this._card.Handle == other.Raw.Handle;
        }
    }
}
