using System;
using UnityEngine;

namespace BrataRen.MenuSystem
{
    /// <summary>
    /// Runs a menu's transition on the frame loop and calls back when it has ended.
    /// </summary>
    public class TransitionController : MonoBehaviour
    {
        public float duration = 0.25f;

        public void Appear(Action onCompleted)
        {
            Util.DelayedCall(duration, onCompleted);
        }

        public void Disappear(Action onCompleted)
        {
            Util.DelayedCall(duration, onCompleted);
        }
    }
}
