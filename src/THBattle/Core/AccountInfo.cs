namespace THBattle.Core {
    using static Accio;
    using Python.Runtime;
    using UnityEngine;
    using System;
    using System.Collections.Generic;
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
        private static Func<PyObject, string> dd;
        public int UserId { get; private set; }
        public string Username { get; private set; }
        public string Avatar { get; private set; }
        public string Title { get; private set; }
        public int Games { get; private set; }
        public int Credits { get; private set; }
        public int Drops { get; private set; }
        public string[] Badges { get; private set; }

        /// <summary>
        /// Expects a Python sequence shaped as in the remarks above. Any first element other than
        /// "forum" throws FormatException.
        /// </summary>
        public static AccountInfo Parse(PyObject data) {
            var r = new AccountInfo();
            var d = data;
            if (d[0].As<string>() != "forum") {
                throw new FormatException();
            }
            r.UserId = d[1].As<int>();
            r.Username = d[2].As<string>();
            var dd = d[3];
            r.Title = dd["title"].As<string>();
            r.Credits = dd["credits"].As<int>();
            r.Games = dd["games"].As<int>();
            r.Avatar = dd["avatar"].As<string>();
            r.Drops = dd["drops"].As<int>();
            // The badges value must be iterable, and each badge is converted to a string. An empty
            // list gives an empty array.
            r.Badges = ((IEnumerable<PyObject>)dd["badges"]).Select(i => i.As<string>()).ToArray();

            return r;
        }
    }
}
