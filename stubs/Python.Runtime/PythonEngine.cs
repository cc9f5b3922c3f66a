// Stand-in for the Python.Runtime bridge: the engine (an IronPython ScriptEngine), the GIL, errors and constants.
using System;
using System.Threading;
using IronPython.Runtime;
using IronPython.Runtime.Types;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Python.Runtime
{
    public static class PythonEngine
    {
        public enum CompileFlags { EvalInput, FileInput }

        // Python-side helpers; builtins are imported so they can be looked up by name as well.
        const string Helpers = @"from builtins import *
import sys
def imp(n):
    __import__(n)
    return sys.modules[n]
def item(o, k):
    if type(k) is str and not any('__getitem__' in c.__dict__ for c in type(o).__mro__):
        return getattr(o, k)
    return o[k]
def setitem(o, k, v):
    o[k] = v
def has(o, x):
    return x in o
def run(c, mode, fn, g, l):
    if type(c) is str:
        c = compile(c, fn, mode)
    return eval(c, g, l)
";

        static ScriptEngine _engine;
        static ScriptScope _helpers;
        static object _gil = new object();
        static int _depth;
        internal static readonly object End = new object();

        internal static ObjectOperations Ops { get { return _engine.Operations; } }

        public static bool IsInitialized { get { return _engine != null; } }

        // Creates a fresh interpreter and takes the GIL for the calling thread.
        public static void Initialize()
        {
            if (_engine != null) return;
            _engine = IronPython.Hosting.Python.CreateEngine();
            _engine.Runtime.IO.SetOutput(new ConsoleOut(), System.Text.Encoding.UTF8);
            _helpers = _engine.CreateScope();
            _engine.CreateScriptSourceFromString(Helpers, "<bridge>", SourceCodeKind.File).Execute(_helpers);
            _gil = new object();
            _depth = 0;
            AcquireLock();
        }

        public static void Shutdown()
        {
            if (_engine == null) return;
            _engine.Runtime.Shutdown();
            _engine = null;
            _helpers = null;
            if (Monitor.IsEntered(_gil))
                for (; _depth > 0; _depth--) Monitor.Exit(_gil);
        }

        internal static T Guard<T>(Func<T> f)
        {
            if (_engine == null) throw new InvalidOperationException("PythonEngine is not initialized");
            try
            {
                return f();
            }
            catch (PythonException)
            {
                throw;
            }
            catch (Exception e)
            {
                string msg, type;
                var eo = _engine.GetService<ExceptionOperations>();
                eo.GetExceptionMessage(e, out msg, out type);
                throw new PythonException(msg.StartsWith(type + ":") ? msg : type + ": " + msg, eo.FormatException(e), e);
            }
        }

        internal static object Call(string fn, params object[] args)
        {
            return Guard(() => Ops.Invoke(_helpers.GetVariable(fn), args));
        }

        public static PyModule ImportModule(string name)
        {
            return new PyModule(Call("imp", name));
        }

        public static PyObject Compile(string code, CompileFlags flags, string filename = "<string>")
        {
            return new PyObject(Call("compile", code, filename, Mode(flags)));
        }

        public static PyObject RunCode(PyObject code, PyDict globals, PyObject locals)
        {
            return Run(code.Obj, "exec", globals, locals);
        }

        // EvalInput returns the expression's value; FileInput runs statements and returns None.
        public static PyObject RunString(string code, CompileFlags compileFlags, PyDict globals, PyObject locals)
        {
            return Run(code, Mode(compileFlags), globals, locals);
        }

        static PyObject Run(object code, string mode, PyDict globals, PyObject locals)
        {
            object g = globals == null ? new PythonDictionary() : globals.Obj;
            return new PyObject(Call("run", code, mode, "<string>", g, locals == null ? g : locals.Obj));
        }

        static string Mode(CompileFlags flags) { return flags == CompileFlags.EvalInput ? "eval" : "exec"; }

        // The GIL: a reentrant lock. A state returned by BeginAllowThreads is the released depth + 1.
        public static IntPtr BeginAllowThreads()
        {
            int n = Monitor.IsEntered(_gil) ? _depth : 0;
            _depth = 0;
            for (int i = 0; i < n; i++) Monitor.Exit(_gil);
            return new IntPtr(n + 1);
        }

        public static void EndAllowThreads(IntPtr state)
        {
            int n = (int)state - 1;
            for (int i = 0; i < n; i++) Monitor.Enter(_gil);
            _depth += n;
        }

        /// <summary>
        /// This returns a fixed value, not the GIL state that pythonnet returns. ReleaseLock
        /// ignores its argument and undoes one AcquireLock on the same lock, so acquire and release
        /// calls must pair up on the holding thread.
        /// </summary>
        public static IntPtr AcquireLock()
        {
            Monitor.Enter(_gil);
            _depth++;
            return new IntPtr(1);
        }

        public static void ReleaseLock(IntPtr state)
        {
            _depth--;
            Monitor.Exit(_gil);
        }
    }

    public static class PyConstants
    {
        public static PyObject None { get { return new PyObject(null); } }
        public static PyObject True { get { return new PyObject(true); } }
        public static PyObject False { get { return new PyObject(false); } }
        public static PyObject BaseObjectType { get { return new PyObject(DynamicHelpers.GetPythonTypeFromType(typeof(object))); } }
        public static PyObject ListType { get { return new PyObject(DynamicHelpers.GetPythonTypeFromType(typeof(PythonList))); } }
        public static PyObject TupleType { get { return new PyObject(DynamicHelpers.GetPythonTypeFromType(typeof(PythonTuple))); } }
    }

    // Message: "<Python exception type>: <message>"; ToString adds the Python traceback.
    public class PythonException : Exception
    {
        readonly string _traceback;

        public PythonException() : this("Python error") { }
        public PythonException(string message, string traceback = null, Exception inner = null) : base(message, inner)
        {
            _traceback = traceback;
        }

        public override string ToString() { return _traceback ?? Message; }
    }

    // Python errors are raised as PythonException at once, so none is ever pending.
    public static class Exceptions
    {
        public static bool ErrorOccurred() { return false; }
        public static void Clear() { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ForbidPythonThreadsAttribute : Attribute { }

    // Python's stdout writes to whatever Console.Out is at the time.
    class ConsoleOut : System.IO.Stream
    {
        readonly System.Text.Decoder _utf8 = System.Text.Encoding.UTF8.GetDecoder();
        public override void Write(byte[] buffer, int offset, int count)
        {
            var chars = new char[count];
            System.Console.Out.Write(chars, 0, _utf8.GetChars(buffer, offset, count, chars, 0));
        }
        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { return 0; } }
        public override long Position { get { return 0; } set { } }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) { return 0; }
        public override long Seek(long offset, System.IO.SeekOrigin origin) { return 0; }
        public override void SetLength(long value) { }
    }
}
