/*
 * Turns the forum login record received from Python into a plain C# object whose properties can
 * only be set by Parse.
 */
namespace THBattle.Core {
    using static Accio;
    using Python.Runtime;
    using UnityEngine;
    using System;
    using System.Linq;

    /// <summary>
    /// 和官网登录后的信息。
    /// </summary>
    /// <remarks>
    /// data = ['forum', UID, Name, {
    ///     'title'     : Title,
    ///     'credits'   : Credits,
    ///     'games'     : GamePoint,
    ///     'avatar'    : URL,
    ///     'drops'     : DropCount,
    ///     'badges'    : [badge (str, ...)],
    /// }]
    /// </remarks>
    public class AccountInfo {
        public int UserId { get; private set; }
        public string Username { get; private set; }
        public string Avatar { get; private set; }
        public string Title { get; private set; }
        public int Games { get; private set; }
        public int Credits { get; private set; }
        public int Drops { get; private set; }
        public string[] Badges { get; private set; }

        /// <summary>
        /// Takes no GIL itself; CharacterProxy.PlayerAccount calls it while holding the lock.
        /// </summary>
        public static AccountInfo Parse(PyObject data) {
            var r = new AccountInfo();
            // The tag check is the only explicit validation, so a record with any other tag is
            // rejected with FormatException before any field is read.
            if (data[0].As<string>() != "forum") {
                throw new FormatException();
            }
            r.UserId = data[1].As<int>();
            r.Username = data[2].As<string>();
            var details = data[3];
            r.Title = details["title"].As<string>();
            r.Credits = details["credits"].As<int>();
            r.Games = details["games"].As<int>();
            r.Avatar = details["avatar"].As<string>();
            r.Drops = details["drops"].As<int>();
            // Each badge is converted on its own, so an empty Python list gives an empty array,
            // not null.
            r.Badges = details["badges"].Select(i => i.As<string>()).ToArray();

            return r;
        }
    }
}
