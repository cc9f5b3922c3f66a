/*
 * Clicking corks the WarpGate, disconnects it and returns to the server selection scene.
 */
using static Accio;
using UnityEngine;

namespace THBattle.Scene.Lobby
{
    public class Disconnect : MonoBehaviour
    {
        void OnClick()
        {
            Accio.WarpGate.Cork();
            Accio.WarpGate.Disconnect();
            Application.LoadLevel("ServerSelect");
        }
    }
}
