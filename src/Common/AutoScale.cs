/*
 * Keeps this transform's uniform scale in proportion to how wide the Variable rect is compared
 * with the Fixed rect. Each width is measured from side points 0 and 2, relative to this
 * transform. It runs once two frames after Start and again on each OnScreenResize message.
 */
using System;
using System.Collections;
using UnityEngine;
using THBattle.Scene.Common.Helpers;

namespace THBattle.Scene.Common
{
    [RequireComponent(typeof (WeirdUIEventWatcher))]
    public class AutoScale : MonoBehaviour
    {
        public UIRect Variable;
        public UIRect Fixed;

        void OnScreenResize()
        {
            Resize();
        }

        void Start()
        {
            StartCoroutine(DoResize());
        }

        IEnumerator DoResize()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Resize();
        }

        void Resize()
        {
            Transform t = transform;
            var sidesFixed = Fixed.GetSides(t);
            var left = sidesFixed[0];
            var right = sidesFixed[2];
            float wOrig = left.x - right.x;

            var sidesVar = Variable.GetSides(t);
            left = sidesVar[0];
            right = sidesVar[2];
            float wCur = left.x - right.x;
            if (Math.Abs(wCur - wOrig) > 1e-5)
            {
                // The current scale is multiplied by the width ratio. For example, Variable 1200
                // wide against Fixed 1000 at scale 1 gives 1.2 on x and y, with z kept at 1. A
                // difference under 1e-5 leaves the scale as it is.
                float ratio = (wCur / wOrig) * t.localScale.x;
                t.localScale = new Vector3(ratio, ratio, 1f);
            }
        }
    }
}
