// Example host: the Landing scene (landing page and the Accio object) and the ServerSelect scene.
using System.Collections;
using UnityEngine;
using THBattle;
using THBattle.Scene.Common.MessageBox;
using THBattle.Scene.Landing;
using static Example.CommonUi;

namespace Example
{
    public static class LandingScenes
    {
        public static void BuildLanding()
        {
            var root = CreateUiRoot("Landing");
            var page = root.AddComponent<LandingPage>();
            page.Pictures = new GameObject[3];
            for (int i = 0; i < 3; i++) {
                page.Pictures[i] = Node(root, "Picture" + i, false);
                page.Pictures[i].AddComponent<UITexture>();
            }
            page.StatusLabel = Label(root, "Status");
            page.BadConnectivity = Label(root, "BadConnectivity", "网络连接失败，请检查网络设置", false).gameObject;
            page.AccioComponent = BuildAccio();
        }

        // Enabled by the landing page once the zips are there; enabling it starts the interpreter.
        static Accio BuildAccio()
        {
            var go = Node(null, "Accio", false);
            var accio = go.AddComponent<Accio>();
            accio.enabled = false;
            go.AddComponent<WarpGateController>().enabled = false;
            SetupMessageBox(go.AddComponent<MessageBoxController>());
            go.SetActive(true);
            return accio;
        }

        public static void BuildServerSelect()
        {
            var root = CreateUiRoot("ServerSelect");
            root.AddComponent<ServerSelect>().Status = Label(root, "Status");
        }
    }

    // Connects and logs in with the command-line options once the WarpGate runs, then loads Lobby.
    public class ServerSelect : MonoBehaviour
    {
        public UILabel Status;

        void Start()
        {
            StartCoroutine(Connect());
        }

        IEnumerator Connect()
        {
            while (WarpGateController.GilState.Instance == null)
                yield return null;
            var o = Boot.Options;
            Status.text = "正在连接 " + o.Host + ":" + o.Port;
            // Events of the login wait in Python until the lobby has loaded (loading uncorks).
            Accio.WarpGate.Cork();
            Accio.WarpGate.Connect(o.Host, o.Port);
            Accio.WarpGate.Authenticate(o.User, o.Password);
            yield return null;
            Application.LoadLevel("Lobby");
        }
    }
}
