/*
 * Collects the game id, user id and user name on Start, all while holding the GIL. The game id is
 * read through a Python snippet and falls back to 0 if that lookup raises. Send posts these with
 * the typed text as a form.
 */
using System.Collections;
using UnityEngine;
using Python.Runtime;

namespace THBattle.Scene.Common
{
    public class BugReport : MonoBehaviour
    {
        public UIInput Input;
        public UIButton SendButton;
        public AudioClip SentAudio;

        private int _userId;
        private int _gameId;
        private string _userName;

        void Start()
        {
            const string script = @"from game.autoenv import Game

try:
    g = Game.getgame()
    gameid = g.gameid
except:
    gameid = 0
";
            using(Accio.WarpGate.WithGIL())
            {
                PyDict scope = new PyDict();
                PythonEngine.RunString(script, PythonEngine.CompileFlags.FileInput, scope, scope);
                _gameId = scope["gameid"].As<int>();
                var ai = Accio.WarpGate.GetAccount();
                _userId = ai.UserId;
                _userName = ai.Username;
            }
        }

        public void Send()
        {
            StartCoroutine(DoSend());
        }

        IEnumerator DoSend()
        {
            // Blank or whitespace-only text sends nothing. The button stays disabled after posting
            // because the form is destroyed anyway.
            if (Input.value.Trim() == string.Empty) yield break;
            SendButton.isEnabled = false;
            WWWForm form = new WWWForm();
            form.AddField("userid", _userId);
            form.AddField("gameid", _gameId);
            form.AddField("username", _userName);
            form.AddField("type", "Unity");
            form.AddField("text", Input.value);
            yield return new WWW("http://reports.example/interconnect/bugreport", form);
            // The sound plays on a separate object so it outlives this form, and that object is
            // removed after one second.
            GameObject holder = new GameObject();
            holder.AddComponent<AudioSource>().PlayOneShot(SentAudio);
            Destroy(holder, 1);
            NGUITools.Destroy(gameObject);
        }
    }
}
