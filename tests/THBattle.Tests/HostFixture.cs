using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace THBattle.Tests
{
    /// <summary>
    /// Boots the example host once per test run, as Program does: data folder, web server stand-in
    /// behind http_proxy, then Landing until the Lobby shows. The interpreter can start only once in a
    /// process, so every test shares this session.
    /// </summary>
    public class HostFixture : IDisposable
    {
        public static string DataPath;

        public HostFixture()
        {
            DataPath = Path.Combine(Path.GetTempPath(), "thb-tests-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(DataPath);
            Application.persistentDataPath = DataPath;
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + WebServer.Start(0));
            Boot.RegisterAll();
            Application.LoadLevel("Landing");
            for (int i = 0; i < 400 && Application.loadedLevelName != "Lobby"; i++)
                EngineHost.Frame();
            EngineHost.Frames(5);
        }

        public void Dispose()
        {
            WebServer.Stop();
        }
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }
}
