/*
 * Turns system events into danmaku lines in the "default" history. Observer and chat messages show
 * the sender in a color that depends on the kind. Speaker messages add a node name and a fixed
 * tag. System messages are shown bold in red. Node names come from the Python settings.ServerNames
 * mapping.
 */
using System.Collections.Generic;

using UnityEngine;
using Python.Runtime;

namespace THBattle.Scene.Common.Chat
{
    using Core;

    public class ChatLogic : MonoBehaviour
    {
        public Danmaku Danmaku;

        private Dictionary<string, string> _nodeMapping;

        void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName)
            {
                case "ob_msg":
                case "chat_msg":
                    Danmaku.AddDanmaku(string.Format("{0}{1}[-]：{2}", ev.EventName == "ob_msg" ? "[9F5F9F]" : "[FF0000]", ev.Arg[0].As<string>(), ev.Arg[1].As<string>()), "default");
                    break;
                case "speaker_msg":
                    // The whole argument is converted to an object array whose first three items
                    // are the node key, the sender and the text.
                    var arg = (object[])ev.Arg.AsRecursive();
                    Danmaku.AddDanmaku(string.Format("[208020]{0}[-][CC3299]『文々。新闻』[-][FF0000]{1}[-]：{2}", GetNodeName((string)arg[0]), arg[1], arg[2]), "default");
                    break;
                case "system_msg":
                    Danmaku.AddDanmaku(string.Format("[FF0000][b]{0}[-][-]", ev.Arg[1].As<string>()), "default");
                    break;
            }
        }

        string GetNodeName(string s)
        {
            // The mapping is read once, under the GIL, on the first speaker message and then
            // cached. A key missing from the mapping is shown as the raw key.
            if (_nodeMapping == null)
            {
                using (Accio.WarpGate.WithGIL())
                {
                    var items = PythonEngine.ImportModule("settings")._("ServerNames").InvokeMethod("items");
                    _nodeMapping = new Dictionary<string, string>();
                    foreach (PyObject ni in items)
                    {
                        _nodeMapping[ni[0].As<string>()] = ni[1].As<string>();
                    }
                    items.Dispose();
                }
            }
            string nn;
            if (!_nodeMapping.TryGetValue(s, out nn))
                nn = s;
            return nn;
        }
    }
}
