/*
 * Wraps a Python character object and exposes its ui_meta strings, its life state and the owning
 * player's account, each read from Python under the GIL on access. LifeInfo is a plain snapshot
 * struct for the three life fields.
 */
namespace THBattle.Core {
    using static Accio;
    using System;
    using System.Runtime.InteropServices;
    using Python.Runtime;
    using UnityEngine;

    public struct LifeInfo {
        public int Life;
        public int MaxLife;
        public bool Dead;

        public LifeInfo(int life, int maxlife, bool dead) {
            this.Life = life;
            this.MaxLife = maxlife;
            this.Dead = dead;
        }
    }

    public class CharacterProxy : IEquatable<CharacterProxy> {
        private readonly PyObject _ch;
        public CharacterProxy(PyObject ch) {
            this._ch = ch;
        }

        public PyObject Raw { get { return this._ch; } }

        private T _getm<T>(string attr) {
            using (WarpGate.WithGIL()) {
                return this._ch._("ui_meta")._(attr).As<T>();
            }
        }

        /// <summary>
        /// Unlike CardProxy, this falls back to def on any falsy result, so an empty string, 0 or
        /// False returns def as well as None.
        /// </summary>
        private T _getm<T>(string attr, T def) {
            using (WarpGate.WithGIL()) {
                var r = this._ch._("ui_meta")._(attr, PyConstants.None);
                return r.IsTrue() ? r.As<T>() : def;
            }
        }

        public string CharacterName { get { return this._getm<string>("char_name"); } }
        public string PortraitImage { get { return this._getm<string>("port_image"); } }
        public string FigureImage { get { return this._getm<string>("figure_image", null); } }
        public string Description { get { return this._getm<string>("description"); } }
        public LifeInfo Life {
            get {
                // All three fields are read under one GIL hold, so no other Python thread can
                // change them between the reads.
                using (WarpGate.WithGIL()) {
                    return new LifeInfo(
                        this._ch._("life").As<int>(),
                        this._ch._("maxlife").As<int>(),
                        this._ch._("dead").As<bool>()
                    );
                }
            }
        }

        public AccountInfo PlayerAccount {
            get {
                using (WarpGate.WithGIL()) {
                    // Calls the account's __data__ method and parses the result; Parse throws
                    // FormatException if the record is not tagged forum.
                    var raw = this._ch._("account").InvokeMethod("__data__");
                    return AccountInfo.Parse(raw);
                }
            }
        }

        public bool Equals(CharacterProxy other) {
            return this._ch.Handle == other.Raw.Handle;
        }
    }

}
