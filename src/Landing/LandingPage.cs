/*
 * Runs the startup sequence. It shows a random splash picture, checks internet reachability,
 * fetches the interpreter and game-logic archives, and hands their paths to WarpGateController. It
 * then enables the Accio component and loads the ServerSelect scene. Download resolves an index
 * URL to an archive URL and caches the archive in persistent data storage under its file name.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static Accio;
using Python.Runtime;
using THBattle.Core;
using UnityEngine;

namespace THBattle.Scene.Landing
{
    public class LandingPage : MonoBehaviour
    {
        public GameObject[] Pictures;
        public UILabel StatusLabel;
        public Accio AccioComponent;
        public GameObject BadConnectivity;

        void Start()
        {
            StartCoroutine(CheckAndUpdate());
        }

        IEnumerator CheckAndUpdate()
        {
            // Random.Range with ints excludes the maximum, so any picture index is valid.
            Pictures[UnityEngine.Random.Range(0, Pictures.Length)].SetActive(true);
            StatusLabel.text = "检查更新……";
            yield return new WaitForSeconds(2);
            var ncsi = new WWW("http://www.baidu.com/robots.txt");
            yield return ncsi;
            // Reachability is judged by whether the fetched text contains an expected marker; if
            // it does not, a warning object is shown and the sequence stops.
            if (!ncsi.text.Contains("Baidu")) {
                BadConnectivity.SetActive(true);
                yield break;
            }
            // Download Interpreter
            yield return StartCoroutine(Download("http://updates.example/update-index/python27", path => {
                WarpGateController.InterpreterZipPath = path; }));
            yield return null;
            // Download Logic
            yield return StartCoroutine(Download("http://updates.example/update-index/" + GameVersion.VersionString, path => {
                WarpGateController.LogicZipPath = path; }));
            StatusLabel.text = "少女祈祷中……";
            yield return null;
            // Enabled only after both archive paths have been set.
            AccioComponent.enabled = true;
            yield return new WaitForSeconds(1);
            Application.LoadLevel("ServerSelect");
        }

        /// <summary>
        /// The index body is the archive URL, and its last path segment names the cache file, so an
        /// archive already on disk is never downloaded again.
        /// </summary>
        IEnumerator Download(string url, Action<string> cb)
        {
            var index = new WWW(url);
            yield return index;
            var zip = index.text;
            var fn = zip.Split('/').Last();
            var path = Path.Combine(Application.persistentDataPath, fn);
            if (!File.Exists(path)) {
                var www = new WWW(zip);
                while (!www.isDone) {
                    StatusLabel.text = string.Format("正在下载（{0:P}）", www.progress);
                    yield return new WaitForSeconds(0.1f);
                }
                // Bytes are written only when the request reports no error, but cb receives the
                // path either way.
                if (string.IsNullOrEmpty(www.error))
                    File.WriteAllBytes(path, www.bytes);
            }
            cb(path);
        }
    }
}
