/*
 * Chat panel with a history view. SendChat and SendSpeaker pass the input text to two different
 * WarpGate calls and then destroy the panel. History comes from Danmaku's per-type lists:
 * "default" is shown at start, and toggles switch the type using the name held in their TagData.
 */
using System.Text;
using UnityEngine;

namespace THBattle.Scene.Common.Chat
{
    public class ChatBox : MonoBehaviour
    {
        public UIInput Input;
        public UILabel HistoryLabel;
        public UIScrollView HistoryScrollView;

        void Start()
        {
            SetText("default");
        }

        public void SendChat()
        {
            Accio.WarpGate.Chat(Input.value);
            NGUITools.Destroy(gameObject);
        }

        public void SendSpeaker()
        {
            Accio.WarpGate.Speaker(Input.value);
            NGUITools.Destroy(gameObject);	
        }

        void SetText(string type)
        {
            HistoryLabel.text = BuildText(Danmaku.GetHistory(type));
            HistoryScrollView.SetDragAmount(0f, 1f, true);
        }

        string BuildText(System.Collections.Generic.List<string> history)
        {
            StringBuilder sb = new StringBuilder();
            // Each line is converted to NGUI markup and wrapped in a black color tag. For example,
            // lines a and b give "[000000]a[-]\n[000000]b[-]\n[000000][-]\n".
            sb.Append("[000000]");
            foreach (string line in history)
            {
                sb.Append(Core.Utils.ThbCode2NguiBbCode(line));
                sb.Append("[-]\n[000000]");
            }
            sb.Append("[-]\n");
            return sb.ToString();
        }

        public void OnViewToggle(UIToggle toggle)
        {
            // A toggle reports both turning off and turning on, and only the one turning on
            // reloads the view.
            if (!toggle.value) return;
            SetText(toggle.GetComponent<TagData>().StringValue);
        }
    }
}
