namespace THBattle.Core {
    using System.Linq;
    using Python.Runtime;

    public class InputTransaction {
        public PyObject Raw { get; private set; }
        public PyObject Game { get; private set; }

        public InputTransaction(PyObject raw, PyObject game) {
            Raw = raw;
            Game = game;
        }

        public string Name { get { return Raw._("name").As<string>(); } }
        public PyObject[] Involved { get { return Raw._("involved").ToArray(); } }
    }

    /// <summary>
    /// One input asked of a player. The reply point, when given, takes back what set_result,
    /// set_card, set_option or set_choice stored on the inputlet.
    /// </summary>
    public class Inputlet {
        public PyObject Raw { get; private set; }
        PyObject _irp;

        public Inputlet(PyObject raw) {
            Raw = raw;
        }

        public Inputlet(PyObject raw, PyObject irp) {
            Raw = raw;
            _irp = irp;
        }

        public PyObject Actor { get { return Raw._("actor"); } }
        public int Timeout { get { return Raw._("timeout").As<int>(); } }

        public void Finish() {
            if (_irp == null)
                return;
            _irp.SetAttr("input", Raw.InvokeMethod("data"));
            _irp.InvokeMethod("complete").Dispose();
        }
    }
}
