/*
 * Hosts the embedded Python client and bridges it with Unity. Start initializes the interpreter,
 * extends sys.path, sets options, runs Warpgate.init and keeps three Python callables, then
 * releases the GIL. After that, Python is touched only inside WithGIL on the creating thread. Each
 * Update yields to Python and then dispatches events to GameEvent or SystemEvent: pushed-back
 * events first, then those held while corked, then fresh ones. Cork pauses dispatch until the next
 * level load. The public methods forward requests to the executive object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using UnityEngine;
using Python.Runtime;

namespace THBattle
{
    using System.Runtime.CompilerServices;
    using Core;

    public class WarpGateController : MonoBehaviour
    {
        /// <summary>
        /// Both must be set before Start, which appends them to sys.path.
        /// </summary>
        public static string LogicZipPath = string.Empty;
        public static string InterpreterZipPath = string.Empty;

        /// <summary>
        /// Counts nested GIL holds for the thread that created it. The first Lock takes the GIL
        /// back from the saved thread state. The Dispose that brings the count to zero releases it
        /// again. For example, a caller inside WithGIL that calls GetAccount goes 0→1→2→1→0, and
        /// the GIL is freed only at the last step.
        /// </summary>
        public class GilState : IDisposable
        {
            private int _lockLevel;
            /// <summary>
            /// Zero while the GIL is held; otherwise the state saved by BeginAllowThreads.
            /// </summary>
            private IntPtr _threadState = IntPtr.Zero;
            private readonly int _threadId;

            private GilState(IntPtr ts)
            {
                _threadState = ts;
                _lockLevel = 0;
                _threadId = Thread.CurrentThread.ManagedThreadId;
            }

            public static GilState Instance { get; private set; }

            /// <summary>
            /// Start calls this once, with the state from releasing the GIL. A second call throws.
            /// </summary>
            public static void Init(IntPtr ts)
            {
                if (Instance != null)
                    throw new Exception("WTF?!");
                Instance = new GilState(ts);
            }

            public void Lock()
            {
                lock (this)
                {
                    // Only the creating thread may use this counter. Other threads take the GIL
                    // through PythonEngine.AcquireLock, as GilState2 does.
                    if (_threadId != Thread.CurrentThread.ManagedThreadId)
                        throw new Exception("Touching GIL in different thread! use PythonEngine.AcquireLock!");
                    if (_lockLevel < 0)
                        throw new Exception("LockLevel < 0!");
                    if (_lockLevel == 0)
                    {
                        if (_threadState == IntPtr.Zero)
                            throw new Exception("Lost track of Python GIL state!");
                        PythonEngine.EndAllowThreads(_threadState);
                        _threadState = IntPtr.Zero;
                    }
                    ++_lockLevel;
                }
            }

            public void Dispose()
            {
                lock (this)
                {
                    if (_threadId != Thread.CurrentThread.ManagedThreadId)
                        throw new Exception("Touching GIL in different thread! use PythonEngine.AcquireLock!");
                    if (_lockLevel <= 0)
                        throw new Exception("LockLevel <= 0!");
                    --_lockLevel;
                    if (_lockLevel == 0)
                    {
                        if (_threadState != IntPtr.Zero)
                            throw new Exception("Lost track of Python GIL state!");
                        // Releasing at level zero lets Python threads run between WithGIL blocks.
                        _threadState = PythonEngine.BeginAllowThreads();
                    }
                }
            }
        }

        /// <summary>
        /// A GIL hold usable from any thread, with no nesting count: it acquires in the constructor
        /// and releases in Dispose.
        /// </summary>
        public class GilState2 : IDisposable
        {
            private readonly IntPtr _tstate;

            public GilState2()
            {
                _tstate = PythonEngine.AcquireLock();
            }

            public void Dispose()
            {
                PythonEngine.ReleaseLock(_tstate);
            }
        }

        /// <summary>
        /// Returns the shared GilState already locked, so using (WithGIL()) unlocks it at the
        /// matching Dispose.
        /// </summary>
        public GilState WithGIL()
        {
            GilState.Instance.Lock();
            return GilState.Instance;
        }

        [ForbidPythonThreads]
        public static PyObject GetTextAsset(string name)
        {
            TextAsset asset = Resources.Load(name) as TextAsset;
            // Null when no TextAsset has that name; otherwise the asset's raw bytes as a Python
            // string.
            return asset == null ? null : new PyAnsiString(asset.bytes);
        }
            
        private void Start()
        {
            Debug.Log("Opening WarpGate...");
            // Only one controller may initialize the interpreter, and a second Start throws.
            if (PythonEngine.IsInitialized)
                throw new Exception("WTF!");
            PythonEngine.Initialize();
            using (PyList p = new PyList(PythonEngine.ImportModule("sys")._("path")))
            {
                p.Append(new PyString(LogicZipPath));
                p.Append(new PyString(InterpreterZipPath));
            }
            PythonEngine.ImportModule("encodings");
            // These flags are set before client.unity.warpgate is imported and initialized.
            PyObject options = PythonEngine.ImportModule("options");
            if (options == null)
                throw new PythonException();
            options.SetAttr("no_update", PyConstants.True);
            options.SetAttr("no_crashreport", PyConstants.True);
            options.SetAttr("show_hidden_mode", PyConstants.False);
            options.Dispose();

            Debug.Log("OpenWarpGate: init");
            PyModule module = PythonEngine.ImportModule("client.unity.warpgate");
            if (Exceptions.ErrorOccurred())
                throw new PythonException();
            PyDict globalDict = module.GetDict();
            try
            {
                // If init fails the client cannot work, so the interpreter is shut down, this
                // controller is disabled and the application quits.
                PythonEngine.RunString("Warpgate.init()", PythonEngine.CompileFlags.EvalInput, globalDict, globalDict).Dispose();
            }
            catch (PythonException ex)
            {
                Debug.LogError(ex);
                PythonEngine.Shutdown();
                enabled = false;
                Application.Quit();
                return;
            }

            // These live until the editor's OnDestroy: the event fetcher for LoopProcessFresh, the
            // executive for the request methods, and a short gevent sleep for LoopYield.
            PyObject funcs = PythonEngine.RunString(@"(Warpgate.get_events, Warpgate.executive, lambda: gevent.sleep(0.00005))", PythonEngine.CompileFlags.EvalInput, globalDict, globalDict);
            _pyWrapGetEvents = funcs[0];
            _pyWrapExecutive = funcs[1];
            _pyWrapSwitch = funcs[2];
            funcs.Dispose();

            if (Application.isEditor)
            {
                PythonEngine.RunString("Warpgate.start_backdoor()", PythonEngine.CompileFlags.EvalInput, globalDict, globalDict).Dispose();
            }

            // Releases the GIL held since Initialize and saves the thread state. All the setup
            // above needs the GIL, so this has to come last. Every later Python call must run
            // inside WithGIL.
            GilState.Init(PythonEngine.BeginAllowThreads());
            _corkedEvents = new Queue<PyObject>();
            _pushBackEvents = new Stack<CoreEvent>();
        }

        private void Update()
        {
            // While corked nothing runs, not even the gevent yield.
            if (_corked) return;
            using (WithGIL())
            {
                LoopYield();
                // If a replayed event corks again, fresh events are not fetched this frame.
                if (LoopProcessPushBackCorked())
                    return;
                LoopProcessFresh();
            }
        }

        private void LoopProcessFresh()
        {
            // If a handler corks partway through a batch, the rest of the batch is queued without
            // being disposed and replayed later in order.
            var events = _pyWrapGetEvents.Invoke();
            foreach (PyObject ret in events)
            {
                if (logEvent)
                    Debug.Log("Event from PyWrap: " + ret.Repr());
                try
                {
                    if (_corked)
                    {
                        _corkedEvents.Enqueue(ret);
                    }
                    else
                    {
                        ProcessWarpGateEvent(ret);
                        ret.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            events.Dispose();
        }

        private void LoopYield()
        {
            // HACK: force gevent sleep to give python threads a run
            _pyWrapSwitch.Invoke().Dispose();
        }

        /// <summary>
        /// Returns true when a replayed event corks again. Push-back events come off a stack, so
        /// PushBack(A) then PushBack(B) replays B, then A, then held events in arrival order.
        /// </summary>
        private bool LoopProcessPushBackCorked()
        {
            while (_pushBackEvents.Count != 0)
            {
                RedispatchWarpGateEvent(_pushBackEvents.Pop());
                if (_corked)
                    return true;
            }
            while (_corkedEvents.Count != 0)
            {
                var ret = _corkedEvents.Dequeue();
                ProcessWarpGateEvent(ret);
                ret.Dispose();
                if (_corked)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Re-sends a built event to the handler for its type; other types are dropped.
        /// </summary>
        private void RedispatchWarpGateEvent(CoreEvent ev)
        {
            CoreEventHandler h = null;
            switch(ev.Type)
            {
                case CoreEventType.Game: h = GameEvent; break;
                case CoreEventType.System: h = SystemEvent; break;
            }
            if (h != null)
            {
                h(ev);
            }
        }

        /// <summary>
        /// Expects a Python sequence whose first item names the kind. A game event has three more
        /// items, the second a string. A system event has a string name and an argument. Failures
        /// are logged, so one bad event does not stop the rest.
        /// </summary>
        private void ProcessWarpGateEvent(PyObject ev)
        {
            CoreEventHandler handler = null;
            CoreEvent e = null;
            try
            {
                switch(ev[0].As<string>())
                {
                    case "game_event":
                        e = new GameEvent(ev[1], ev[2].As<string>(), ev[3]);
                        handler = GameEvent;
                        break;

                    case "system_event":
                        e = new SystemEvent(ev[1].As<string>(), ev[2]);
                        handler = SystemEvent;
                        break;

                    default:
                        Debug.LogWarning("Undefined event " + ev.ToString());
                        break;
                }
                if (handler != null)
                    handler(e);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// When true, every fetched event is logged with its repr.
        /// </summary>
        public bool logEvent = true;
        public event CoreEventHandler GameEvent;
        public event CoreEventHandler SystemEvent;

        /// <summary>
        /// A level load ends any Cork, so held events are replayed on the next Update.
        /// </summary>
        private void OnLevelWasLoaded(int level)
        {
            _corked = false;
        }

        public void Cork()
        {
            _corked = true;
        }

        /// <summary>
        /// Queued events are re-dispatched on the next uncorked Update, ahead of held and fresh
        /// events.
        /// </summary>
        public void PushBack(CoreEvent ev)
        {
            _pushBackEvents.Push(ev);
        }

        public void OnDestroy()
        {
            // A disabled controller is skipped, including one whose Warpgate.init failed and
            // already shut Python down.
            if (!enabled)
                return;
            if (Application.isEditor)
            {
                // The GIL is taken and never handed back, since the interpreter shuts down below.
                // The callables are released before Shutdown.
                GilState.Instance.Lock();
                _pyWrapGetEvents.Dispose(); _pyWrapGetEvents = null;
                _pyWrapSwitch.Dispose(); _pyWrapSwitch = null;
                _pyWrapExecutive.Dispose(); _pyWrapExecutive = null;
                using (var module = PythonEngine.ImportModule("client.unity.warpgate"))
                {
                    using (var globalDict = module.GetDict())
                    {
                        PythonEngine.RunString("[Warpgate.stop_backdoor(), Warpgate.shutdown()]", PythonEngine.CompileFlags.EvalInput, globalDict, globalDict).Dispose();
                    }
                }
                PythonEngine.Shutdown();
                Debug.Log("WarpGate collapsed.");
            }
            else
            {
                // Outside the editor, the interpreter is left running and only an error is logged.
                Debug.LogError("WarpGate unexpectedly shutdown!");
            }
        }

        /// <summary>
        /// Each request method wraps its executive call in WithGIL, so a caller already holding the
        /// GIL may nest. Only GetAccount and Connect read their result; the others dispose it
        /// unread.
        /// </summary>
        public AccountInfo GetAccount()
        {
            using (WithGIL())
            {
                return AccountInfo.Parse(_pyWrapExecutive.InvokeMethod("get_account_data"));
            }
        }

        public string Connect(string host, int port)
        {
            using (WithGIL())
            {
                using (var ret = _pyWrapExecutive.InvokeMethod("connect_server", new PyObject[] { new PyString(host), new PyInt(port) }))
                    return ret.As<string>();
            }
        }

        public void Disconnect()
        {
            Debug.Log("Disconnect!");
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("disconnect").Dispose();
            }
        }

        public void Authenticate(string username, string password)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("auth").Invoke(new PyString(username), new PyString(password)).Dispose();
            }
        }

        public void CancelReady()
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("cancel_ready").Dispose();
            }
        }

        public void Chat(string text)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("chat").Invoke(new PyString(text)).Dispose();
            }
        }

        public void ChangeLocation(int location)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("change_location").Invoke(new PyInt(location)).Dispose();
            }
        }

        public void CreateGame(string mode, string roomname, bool inviteOnly)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("create_game").Invoke(new PyString(mode), new PyString(roomname), PyObject.From(inviteOnly)).Dispose();
            }
        }

        public void ExitGame()
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("exit_game").Invoke().Dispose();
            }
        }

        public void GetLobbyInfo()
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("get_lobbyinfo").Invoke().Dispose();
            }
        }

        public void GetReady()
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("get_ready").Invoke().Dispose();
            }
        }

        public void InviteGrant(int gameid, bool permit)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("invite_grant").Invoke(new PyInt(gameid), PyObject.From(permit)).Dispose();
            }
        }

        public void InviteUser(int userId)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("invite_user").Invoke(new PyInt(userId)).Dispose();
            }
        }

        public void JoinGame(int gameid)
        {
            using (WithGIL())
            {
                _pyWrapExecutive._("join_game").Invoke(new PyInt(gameid)).Dispose();
            }
        }

        public void KickUser(int uid)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("kick_user", new PyInt(uid)).Dispose();
            }
        }

        public void ObserveGrant(int uid, bool permit)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("observe_grant", new PyInt(uid), permit ? PyConstants.True : PyConstants.False).Dispose();
            }
        }

        public void ObserveUser(int uid)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("observe_user", new PyInt(uid)).Dispose();
            }
        }

        public void QueryGameInfo(int gameid)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("query_gameinfo", new PyInt(gameid)).Dispose();
            }
        }

        public void QuickStartGame()
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("quick_start_game").Dispose();
            }
        }

        public void SetGameParam(string k, object v)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("set_game_param", new PyString(k), PyObject.From(v)).Dispose();
            }
        }

        public void Speaker(string text)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("speaker", new PyString(text)).Dispose();
            }
        }

        public void Ignite(PyObject game)
        {
            using (WithGIL())
            {
                _pyWrapExecutive.InvokeMethod("ignite", game).Dispose();
            }
        }

        private PyObject _pyWrapGetEvents;
        private PyObject _pyWrapSwitch;
        private PyObject _pyWrapExecutive;
        /// <summary>
        /// Set by Cork and cleared by a level load.
        /// </summary>
        private bool _corked;
        /// <summary>
        /// Events given back through PushBack, replayed newest first.
        /// </summary>
        private Stack<CoreEvent> _pushBackEvents;
        /// <summary>
        /// Python events fetched while corked, in arrival order, disposed after replay.
        /// </summary>
        private Queue<PyObject> _corkedEvents;
    }
}
