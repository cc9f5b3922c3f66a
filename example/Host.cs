// Example host: the commands typed into the console (frames, click, input, call, drag, py, dump).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Python.Runtime;
using THBattle;
using UnityEngine;

namespace Example
{
    public static class Host
    {
        /// <summary>
        /// Private and only ever set to true, by the quit command, so once quit is typed Quit stays
        /// true for the rest of the run.
        /// </summary>
        static bool _quit;

        // `quit`, or Application.Quit() from the program: the engine would stop running frames then.
        public static bool Quit { get { return _quit || EngineHost.QuitRequested; } }

        /// <summary>
        /// Printed by the help command and once at startup by Program; the argument forms it lists
        /// are the ones Arg and Pick accept.
        /// </summary>
        public const string Help =
@"commands:
  frames N              run N frames (0.05 s each)
  click PATH            send OnClick to the object, then run a frame
  input PATH TEXT       set the UIInput's value
  call PATH METHOD [ARG...]  call a method of a component of the object (ARG: number, true/false,
                        text, r,g,b[,a] for a colour, or a PATH for an object/component parameter),
                        then run a frame
  drag PATH X [TO]      drag the object to local x (under TO when given), drop it, run a frame
  resize W H            set the screen (UIRoot) size, fire UICamera.onScreenResize, run a frame
  py LINE               run a Python line in client.unity.warpgate's namespace
  dump [PATH]           print the active objects under PATH (all roots when absent)
  help | quit
PATH: object names from a root joined by '/', e.g. Lobby/UI/GamesList/Pending/GameListItem;
NAME#K picks the K-th (from 0) active child of that name, #K the K-th child.";

        /// <summary>
        /// Number text such as 0.5 or 1,0,0 is parsed with a dot as decimal separator whatever the
        /// machine's locale is.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Runs one console line and returns the text to print, or an empty string when there is
        /// nothing to report. Every exception is caught below and turned into an "error: ..."
        /// string, so a bad path, a bad number or a missing component never escapes to the caller.
        /// </summary>
        public static string Run(string commandLine)
        {
            var line = commandLine.Trim();
            // Blank lines and lines starting with # do nothing, so script files can hold comments.
            if (line.Length == 0 || line.StartsWith("#"))
                return "";
            // The command is the first word and rest is everything after the first space, trimmed.
            // For example, "input Lobby/Name hi there" gives cmd "input" and rest "Lobby/Name hi
            // there".
            var sp = line.IndexOf(' ');
            var cmd = sp < 0 ? line : line.Substring(0, sp);
            var rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            try {
                switch (cmd) {
                case "frames":
                    // With no count one frame runs. The loop stops early once Quit turns true, for
                    // example when a frame calls Application.Quit. A non-number count throws in
                    // int.Parse and is reported as an error.
                    for (int i = rest.Length == 0 ? 1 : int.Parse(rest); i > 0 && !Quit; i--)
                        EngineHost.Frame();
                    return "";
                case "click":
                    return Click(Find(rest));
                case "input": {
                    // Splitting into at most two pieces keeps the spaces inside the text. "input
                    // PATH" with no text clears the value. An object without a UIInput gets null
                    // from GetComponent, and the resulting exception is reported as an error.
                    var a = Split(rest, 2);
                    Find(a[0]).GetComponent<UIInput>().value = a.Length > 1 ? a[1] : "";
                    return "";
                }
                case "call":
                    // Arguments are split on every space, so text arguments of call cannot contain
                    // spaces, unlike input.
                    return Call(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                case "drag":
                    return Drag(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                case "resize": {
                    var a = Split(rest, 2);
                    // Every UIRoot in the scene gets the same manual size. A missing H makes a[1]
                    // throw, and that is reported as an error.
                    foreach (var r in UnityEngine.Object.FindObjectsOfType<UIRoot>()) {
                        r.manualWidth = int.Parse(a[0]);
                        r.manualHeight = int.Parse(a[1]);
                    }
                    // The event fires only when something subscribed to it. The frame after it
                    // lets layouts react to the new size.
                    if (UICamera.onScreenResize != null)
                        UICamera.onScreenResize();
                    EngineHost.Frame();
                    return "";
                }
                case "py":
                    return Py(rest);
                case "dump":
                    return Dump(rest);
                case "quit":
                    // No frame runs here. Program checks Host.Quit after each command and stops
                    // reading.
                    _quit = true;
                    return "";
                case "help":
                    return Help;
                default:
                    return "unknown command: " + cmd + " (try help)";
                }
            } catch (Exception e) {
                // Methods run through MethodInfo.Invoke throw their own exception wrapped in
                // TargetInvocationException. Unwrapping reports the called method's real message
                // instead of the reflection wrapper's.
                while (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                return "error: " + e.Message;
            }
        }

        /// <summary>
        /// Yields at most n pieces, and the last piece keeps the rest of the string. Runs of spaces
        /// produce no empty entries.
        /// </summary>
        static string[] Split(string s, int n)
        {
            return s.Split(new[] { ' ' }, n, StringSplitOptions.RemoveEmptyEntries);
        }

        // ---- paths
        public static GameObject Find(string path)
        {
            // Leading and trailing slashes are ignored. The first segment is matched among the
            // roots and each later one among the previous match's children. For example,
            // "Lobby/UI/#2" is root Lobby, its child UI, then UI's third child.
            var parts = path.Trim().Trim('/').Split('/');
            GameObject go = Pick(EngineHost.Roots.ToList(), parts[0]);
            // The walk stops at the first segment that matches nothing, and the null then becomes
            // the "no object" exception.
            for (int i = 1; go != null && i < parts.Length; i++)
                go = Pick(Children(go), parts[i]);
            if (go == null)
                throw new Exception("no object " + path);
            return go;
        }

        /// <summary>
        /// Lists every child in transform order, inactive ones included, so the #K index of Pick
        /// counts hidden children too.
        /// </summary>
        static List<GameObject> Children(GameObject go)
        {
            var t = go.transform;
            var l = new List<GameObject>();
            for (int i = 0; i < t.childCount; i++)
                l.Add(t.GetChild(i).gameObject);
            return l;
        }

        static GameObject Pick(List<GameObject> list, string seg)
        {
            // Only the last '#' separates the index, so a name that itself contains '#' still
            // works when an index follows it. Text after '#' that is not a number throws in
            // int.Parse.
            int k = 0, h = seg.LastIndexOf('#');
            if (h >= 0) {
                k = int.Parse(seg.Substring(h + 1));
                seg = seg.Substring(0, h);
                // A bare "#K" indexes all children regardless of name or activity. An index past
                // the end gives null.
                if (seg.Length == 0)
                    return k < list.Count ? list[k] : null;
            }
            var named = list.Where(g => g != null && g.name == seg).ToList();
            // Same-named objects that are active themselves are preferred. Only when none is
            // active do inactive ones count, so a hidden object can still be reached. For example,
            // with three "Item" children where the second is inactive, "Item#1" is the third.
            var active = named.Where(g => g.activeSelf).ToList();
            if (active.Count == 0)
                active = named;
            return k < active.Count ? active[k] : null;
        }

        // ---- input
        static string Click(GameObject go)
        {
            // Nothing is sent and no frame runs when the object is hidden or its button is
            // disabled. The returned text says which case applied.
            if (!go.activeInHierarchy)
                return "inactive: " + go.name;
            var b = go.GetComponent<UIButton>();
            if (b != null && !b.isEnabled)
                return "disabled: " + go.name;
            // OnClick reaches every component on this object that defines it. DontRequireReceiver
            // keeps an object with no handler from raising an error.
            go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            EngineHost.Frame();
            return "";
        }

        static string Call(string[] a)
        {
            var go = Find(a[0]);
            // Only instance methods are searched, public or not.
            const BindingFlags f = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (var c in go.GetComponents<Component>()) {
                // A candidate needs the name and at least as many parameters as arguments given,
                // and the one with the fewest parameters wins. For example, "call X SetValue 3"
                // with both SetValue(int) and SetValue(int,bool) picks the first. Components are
                // tried in GetComponents order, and the first with a match is used.
                var m = c.GetType().GetMethods(f).Where(x => x.Name == a[1] && x.GetParameters().Length >= a.Length - 2)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m == null)
                    continue;
                var ps = m.GetParameters();
                var args = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++)
                    args[i] = i + 2 < a.Length ? Arg(a[i + 2], ps[i].ParameterType) : Type.Missing;
                var r = m.Invoke(c, args);
                EngineHost.Frame();
                // Void methods and null results print nothing; any other result prints as "=> "
                // followed by its ToString.
                return r == null || m.ReturnType == typeof(void) ? "" : "=> " + r;
            }
            throw new Exception("no method " + a[1] + " on " + a[0]);
        }

        static object Arg(string s, Type t)
        {
            // Object and component parameters are looked up as paths. A component the object lacks
            // comes back as null rather than an error.
            if (t == typeof(GameObject))
                return Find(s);
            if (typeof(Component).IsAssignableFrom(t))
                return Find(s).GetComponent(t);
            if (t == typeof(string) || t == typeof(object))
                return s;
            if (t == typeof(Color)) {
                // "1,0,0" becomes opaque red because alpha defaults to 1. "1,0,0,0.5" sets alpha
                // 0.5.
                var c = s.Split(',').Select(x => float.Parse(x, Inv)).ToArray();
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
            }
            // Everything else goes through Convert.ChangeType, so "true" becomes a bool and "0.5"
            // becomes a float under the invariant culture.
            return Convert.ChangeType(s, t, Inv);
        }

        // As NGUI: OnDragStart, the move, then OnDragEnd over the drop surface (UICamera.hoveredObject), which a
        // UIDragDropItem answers by moving into the surface's grid; other objects are moved under TO here.
        static string Drag(string[] a)
        {
            var go = Find(a[0]);
            // TO is resolved before anything moves, so a bad TO path fails without touching the
            // dragged object.
            var to = a.Length > 2 ? Find(a[2]) : null;
            var t = go.transform;
            go.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
            var p = t.localPosition;
            // Only local x changes; y and z keep their values.
            t.localPosition = new Vector3(float.Parse(a[1], Inv), p.y, p.z);
            // Objects with a UIDragDropItem are left for NGUI to move when OnDragEnd arrives.
            // Everything else is reparented here.
            if (to != null && go.GetComponent<UIDragDropItem>() == null) {
                var from = t.parent;
                t.parent = to.transform;
                NGUITools.MarkParentAsChanged(go);
                // Both the old and the new parent re-lay out their grid, so the gap closes in one
                // and the item takes its slot in the other.
                foreach (var g in new[] { from, t.parent })
                    if (g != null && g.GetComponent<UIGrid>() != null)
                        g.GetComponent<UIGrid>().repositionNow = true;
            }
            // hoveredObject is TO, or null without TO, only while OnDragEnd runs. Clearing it
            // afterwards keeps later commands from seeing a stale drop surface.
            UICamera.hoveredObject = to;
            go.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
            UICamera.hoveredObject = null;
            EngineHost.Frame();
            return "";
        }

        static string Py(string line)
        {
            // Both the warp gate and its GIL state must exist before Python code can run.
            if (Accio.WarpGate == null || WarpGateController.GilState.Instance == null)
                return "python is not running yet";
            using (Accio.WarpGate.WithGIL()) {
                // The module dictionary serves as both globals and locals, so names set by one py
                // line stay visible to later py lines in that module.
                var g = PythonEngine.ImportModule("client.unity.warpgate").GetDict();
                try {
                    // FileInput mode accepts statements such as assignments and imports, not only
                    // expressions.
                    PythonEngine.RunString(line, PythonEngine.CompileFlags.FileInput, g, g);
                } catch (PythonException e) {
                    // Python errors come back as plain text. Other exceptions fall through to
                    // Run's catch.
                    return e.Message;
                }
            }
            return "";
        }

        // ---- screen
        static string Dump(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0) {
                var go = Find(path);
                // A hidden target prints one line instead of its subtree.
                if (!go.activeInHierarchy)
                    return go.name + " (inactive)";
                Dump(sb, go, go.name, 0);
            } else {
                // Without a path, every non-null root is listed.
                Level(sb, EngineHost.Roots.Where(r => r != null).ToList(), 0);
            }
            return sb.ToString().TrimEnd('\n');
        }

        static void Level(StringBuilder sb, List<GameObject> list, int depth)
        {
            // Only objects active in the hierarchy are listed. Under an active parent that matches
            // Pick's activeSelf preference, so a printed NAME#K can be pasted back into a path.
            var shown = list.Where(g => g != null && g.activeInHierarchy).ToList();
            foreach (var go in shown) {
                var same = shown.Where(g => g.name == go.name).ToList();
                // Siblings with the same name get their index among the shown ones. For example,
                // two visible "Item" children print as Item#0 and Item#1, while a single one
                // prints plainly.
                Dump(sb, go, same.Count > 1 ? go.name + "#" + same.IndexOf(go) : go.name, depth);
            }
        }

        static void Dump(StringBuilder sb, GameObject go, string name, int depth)
        {
            // Each depth adds two spaces of indent before the name and its state.
            sb.Append(' ', depth * 2).Append(name).Append(Describe(go)).Append('\n');
            Level(sb, Children(go), depth + 1);
        }

        /// <summary>
        /// Builds the text that follows a name in dump: one " key=value" part for each known NGUI
        /// widget or AudioSource present. The result is empty when there are none.
        /// </summary>
        public static string Describe(GameObject go)
        {
            var sb = new StringBuilder();
            var label = go.GetComponent<UILabel>();
            if (label != null)
                sb.Append(" label=").Append(Quote(label.text));
            var sprite = go.GetComponent<UISprite>();
            if (sprite != null)
                sb.Append(" sprite=").Append(sprite.spriteName ?? "-");
            // Colour is shown only when it differs from white, as r,g,b,a with up to two decimals.
            if (sprite != null && sprite.color != Color.white)
                sb.Append(" color=").Append(string.Join(",", new[] { sprite.color.r, sprite.color.g, sprite.color.b, sprite.color.a }.Select(x => x.ToString("0.##", Inv))));
            var tex = go.GetComponent<UITexture>();
            if (tex != null)
                sb.Append(" texture=").Append(tex.mainTexture != null ? "yes" : "none");
            var button = go.GetComponent<UIButton>();
            if (button != null)
                sb.Append(" button=").Append(button.isEnabled ? "on" : "off");
            var toggle = go.GetComponent<UIToggle>();
            if (toggle != null)
                sb.Append(" toggle=").Append(toggle.value ? "on" : "off");
            var bar = go.GetComponent<UIProgressBar>();
            if (bar != null)
                sb.Append(" progress=").Append(bar.value.ToString("0.##", Inv));
            var input = go.GetComponent<UIInput>();
            if (input != null)
                sb.Append(" input=").Append(Quote(input.value));
            foreach (var a in go.GetComponents<AudioSource>())
                sb.Append(" audio=").Append(a.clip != null ? a.clip.name : "-").Append(a.isPlaying ? "/playing" : "/stopped")
                    .Append("@").Append(a.volume.ToString("0.##", Inv));
            // Only the x scale is shown, and only when it is more than 1e-4 away from 1. For
            // example, a scale of 0.5 adds " scale=0.5".
            var s = go.transform.localScale.x;
            if (Math.Abs(s - 1) > 1e-4)
                sb.Append(" scale=").Append(s.ToString("0.###", Inv));
            return sb.ToString();
        }

        static string Quote(string s)
        {
            // Backslashes are escaped first so the escapes added for newlines and quotes are not
            // doubled. A null string prints as "".
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\"", "\\\"") + "\"";
        }
    }
}
