/*
 * Reacts to the "server_dropped" system event by telling the player the connection is lost.
 * Closing that box disconnects the gate and loads the "ServerSelect" scene.
 */
using Python.Runtime;
using UnityEngine;

namespace THBattle.Scene.Common
{
    using Common;
    using Core;

    [RequireComponent(typeof (CoreEventWatcher))]
    public class ServerDisconnectLogic : MonoBehaviour
    {
        private void OnSystemEvent(SystemEvent ev)
        {
            switch (ev.EventName)
            {
                case "server_dropped":
                    // The callback ignores which button was pressed, so any close of the box
                    // disconnects and leaves the scene.
                    Accio.MessageBox.Show("已经与服务器断开链接，请重新启动游戏！", "OK", rst =>
                                                                                              {
                                                                                                  Accio.WarpGate.Disconnect();
                                                                                                  Application.LoadLevel("ServerSelect");
                                                                                              });
                    break;
            }
        }
    }
}
