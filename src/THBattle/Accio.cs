using UnityEngine;
using THBattle;
using THBattle.Scene.Common.MessageBox;

/// <summary>
/// Kept disabled by the landing page until the zips are downloaded. Enabling it starts the
/// interpreter and keeps this object, with its controllers, across scene loads.
/// </summary>
public class Accio : MonoBehaviour
{
    public static WarpGateController WarpGate { get; private set; }
    public static MessageBoxController MessageBox { get; private set; }

    void OnEnable()
    {
        DontDestroyOnLoad(gameObject);
        MessageBox = GetComponent<MessageBoxController>();
        WarpGate = GetComponent<WarpGateController>();
        WarpGate.enabled = true;
    }
}
