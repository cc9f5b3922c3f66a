/*
 * Holds the build version string as a public static field that is not readonly.
 */
using UnityEngine;

namespace THBattle.Core {
    public class GameVersion {
        public static string VersionString = "25219f267496";
    }
}
