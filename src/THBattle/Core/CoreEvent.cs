/*
 * Defines two event kinds that carry Python objects: GameEvent holds the game object, event name
 * and argument, and SystemEvent holds only the name and argument. Each subclass fixes Type by
 * override, so consumers can switch on Type and then downcast.
 */
namespace THBattle.Core {
    using System;

    using Python.Runtime;

    using UnityEngine;

    public class CoreEvent {
        public virtual CoreEventType Type { get; set; }
    }

    public class GameEvent : CoreEvent {
        public PyObject Game;
        public string EventName;
        public PyObject Arg;

        public GameEvent(PyObject game, string eventName, PyObject arg) {
            this.Game = game;
            this.EventName = eventName;
            this.Arg = arg;
        }

        public override CoreEventType Type { get { return CoreEventType.Game; } }
    }

    public class SystemEvent : CoreEvent {
        public string EventName;
        public PyObject Arg;

        public SystemEvent(string eventName, PyObject arg) {
            this.EventName = eventName;
            this.Arg = arg;
        }

        public override CoreEventType Type { get { return CoreEventType.System; } }
    }
}
