/*
 * Holds the shared Confirm, Cancel and DontCare buttons that input handlers bind callbacks to.
 * Connect enables and appends a callback for each argument that is non-null, and ConnectDontCare
 * also shows the DontCare button. Reset disables all three buttons, clears their callbacks and
 * hides DontCare. It runs at Start and from the handlers' Cleanup.
 */
using Python.Runtime;
using UnityEngine;
using THBattle.Core;
using THBattle.Scene.Game.Card;

namespace THBattle.Scene.Game.OperationZone
{
    public class CommonButtons : MonoBehaviour
    {
        public UIButton Confirm;
        public UIButton Cancel;
        public UIButton DontCare;

        void Start()
        {
            Reset();
        }

        public void Connect(EventDelegate.Callback confirm, EventDelegate.Callback cancel)
        {
            if (confirm != null)
            {
                Confirm.isEnabled = true;
                // EventDelegate.Add appends, so callbacks pile up across calls until Reset clears
                // them.
                EventDelegate.Add(Confirm.onClick, confirm);
            }
            if (cancel != null)
            {
                Cancel.isEnabled = true;
                EventDelegate.Add(Cancel.onClick, cancel);
            }
        }

        public void ConnectDontCare(EventDelegate.Callback dontCare)
        {
            DontCare.gameObject.SetActive(true);
            DontCare.isEnabled = true;
            // Unlike Connect, this binds the callback without a null check.
            EventDelegate.Add(DontCare.onClick, dontCare);
        }

        public void Connect(EventDelegate.Callback confirm, EventDelegate.Callback cancel, EventDelegate.Callback dontCare)
        {
            Connect(confirm, cancel);
            ConnectDontCare(dontCare);
        }

        public void Reset()
        {
            Confirm.isEnabled = false;
            Cancel.isEnabled = false;
            DontCare.isEnabled = false;
            Confirm.onClick.Clear();
            Cancel.onClick.Clear();
            DontCare.onClick.Clear();
            // DontCare stays hidden until ConnectDontCare shows it again.
            DontCare.gameObject.SetActive(false);
        }
    }
}
