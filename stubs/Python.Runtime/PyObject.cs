// Stand-in for the Python.Runtime bridge: PyObject and its typed wrappers, over IronPython objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using IronPython.Runtime;
using IronPython.Runtime.Operations;

namespace Python.Runtime
{
    public class PyObject : IEnumerable<PyObject>, IDisposable
    {
        static readonly ConditionalWeakTable<object, object> Ids = new ConditionalWeakTable<object, object>();
        static long _nextId = 0x1000;

        // The IronPython object (null is Python's None).
        internal readonly object Obj;

        internal PyObject(object obj)
        {
            Obj = obj;
        }

        // Same value for every wrapper of one Python object; None, True and False have fixed values.
        public IntPtr Handle
        {
            get
            {
                if (Obj == null) return new IntPtr(0x10);
                if (Obj is bool) return new IntPtr((bool)Obj ? 0x20 : 0x30);
                // In pythonnet, Handle is the Python object's address. Here it is a counter value
                // stored per object in a weak table, so it means nothing as a pointer.
                return new IntPtr((long)Ids.GetValue(Obj, o => Interlocked.Add(ref _nextId, 0x10)));
            }
        }

        public static PyObject From(object value)
        {
            return value as PyObject ?? new PyObject(ToPython(value));
        }

        internal static object ToPython(object v)
        {
            switch (v)
            {
                case null: return null;
                case PyObject p: return p.Obj;
                case string _: case bool _: case int _: case double _: case BigInteger _: return v;
                case float f: return (double)f;
                case long l: return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : new BigInteger(l);
                case Enum e: return Convert.ToInt32(e);
                case IEnumerable seq: return PythonOps.MakeListNoCopy(seq.Cast<object>().Select(ToPython).ToArray());
                default: return v;
            }
        }

        static object Call(string fn, params object[] args)
        {
            return PythonEngine.Call(fn, args);
        }

        public PyObject _(string name) { return new PyObject(Call("getattr", Obj, name)); }
        public PyObject _(string name, PyObject def) { return new PyObject(Call("getattr", Obj, name, ToPython(def))); }
        public PyObject attr(string name) { return _(name); }
        public PyObject attr(string name, PyObject def) { return _(name, def); }
        public bool HasAttr(string name) { return (bool)Call("hasattr", Obj, name); }
        public void SetAttr(string name, PyObject value) { Call("setattr", Obj, name, ToPython(value)); }

        public PyObject this[int index] { get { return new PyObject(Call("item", Obj, index)); } }
        public PyObject this[PyObject key] { get { return new PyObject(Call("item", Obj, ToPython(key))); } }
        // A string key reads an attribute when the object has no __getitem__.
        public PyObject this[string key]
        {
            get { return new PyObject(Call("item", Obj, key)); }
            set { Call("setitem", Obj, key, ToPython(value)); }
        }

        public PyObject Invoke(params PyObject[] args)
        {
            return new PyObject(PythonEngine.Guard(() => PythonEngine.Ops.Invoke(Obj, args.Select(ToPython).ToArray())));
        }

        public PyObject InvokeMethod(string name, params PyObject[] args) { return _(name).Invoke(args); }
        public bool IsTrue() { return (bool)Call("bool", Obj); }
        public bool IsInstance(PyObject cls) { return (bool)Call("isinstance", Obj, ToPython(cls)); }
        public int Length() { return Convert.ToInt32(Call("len", Obj)); }
        public bool Contains(PyObject item) { return (bool)Call("has", Obj, ToPython(item)); }
        public string Repr() { return (string)Call("repr", Obj); }
        public override string ToString() { return (string)Call("str", Obj); }

        public T As<T>()
        {
            if (typeof(T).IsAssignableFrom(typeof(PyObject))) return (T)(object)this;
            if (Obj == null && !typeof(T).IsValueType) return default(T);
            if (typeof(T) == typeof(string) && !(Obj is string))
                throw new PythonException("TypeError: expected str, got " + Repr());
            object o = Obj is BigInteger b && b >= long.MinValue && b <= long.MaxValue ? (object)(long)b : Obj;
            if ((o is int || o is long || o is bool) && typeof(T).IsPrimitive)
                return PythonEngine.Guard(() => (T)Convert.ChangeType(o, typeof(T)));
            return PythonEngine.Guard(() => PythonEngine.Ops.ConvertTo<T>(o));
        }

        // list/tuple -> object[], str -> string, int -> int (long if larger), bool, float -> double,
        // None -> null; anything else stays a PyObject.
        public object AsRecursive() { return Rec(Obj); }

        static object Rec(object o)
        {
            switch (o)
            {
                case null: return null;
                case string _: case bool _: case int _: case double _: return o;
                case BigInteger b: return b >= int.MinValue && b <= int.MaxValue ? (object)(int)b : (long)b;
                case PythonList _: case PythonTuple _: return ((IEnumerable)o).Cast<object>().Select(Rec).ToArray();
                default: return new PyObject(o);
            }
        }

        public IEnumerator<PyObject> GetEnumerator()
        {
            object it = Call("iter", Obj), end = PythonEngine.End;
            for (object x; !ReferenceEquals(x = Call("next", it, end), end);)
                yield return new PyObject(x);
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public override bool Equals(object other)
        {
            var p = other as PyObject;
            return p != null && (ReferenceEquals(Obj, p.Obj) || Handle == p.Handle || (IsValue(Obj) && Equals(Obj, p.Obj)));
        }

        public override int GetHashCode()
        {
            return IsValue(Obj) ? Obj.GetHashCode() : Handle.GetHashCode();
        }

        static bool IsValue(object o) { return o is string || o is int || o is double || o is BigInteger; }

        /// <summary>
        /// This body is empty. pythonnet's Dispose releases the wrapper's reference to the Python
        /// object, while in this stub the wrapped IronPython object is left to the .NET garbage
        /// collector.
        /// </summary>
        public void Dispose() { }
    }

    public class PyString : PyObject
    {
        public PyString(string s) : base(s) { }
    }

    // A Python str holding the bytes one to one (latin-1), so s.encode('latin-1') gives them back.
    public class PyAnsiString : PyObject
    {
        public PyAnsiString(byte[] bytes) : base(System.Text.Encoding.Latin1.GetString(bytes)) { }
    }

    public class PyInt : PyObject
    {
        public PyInt(int value) : base(value) { }
    }

    public class PyList : PyObject
    {
        public PyList() : base(new PythonList()) { }
        public PyList(PyObject[] items) : base(ToPython(items)) { }
        // Wraps the same list object (so sys.path can be appended to); other iterables are copied.
        public PyList(PyObject o) : base(o.Obj is PythonList ? o.Obj : PythonEngine.Call("list", o.Obj)) { }
        public static PyList AsList(PyObject o) { return new PyList(new PyObject(PythonEngine.Call("list", o.Obj))); }
        public void Append(PyObject item) { ((PythonList)Obj).append(ToPython(item)); }
    }

    public class PyTuple : PyObject
    {
        public PyTuple(PyObject[] items) : base(PythonOps.MakeTuple(items.Select(ToPython).ToArray())) { }
    }

    public class PyDict : PyObject
    {
        public PyDict() : base(new PythonDictionary()) { }
        internal PyDict(object dict) : base(dict) { }
    }

    public class PyModule : PyObject
    {
        internal PyModule(object module) : base(module) { }
        public PyDict GetDict() { return new PyDict(PythonEngine.Call("getattr", Obj, "__dict__")); }
    }
}
