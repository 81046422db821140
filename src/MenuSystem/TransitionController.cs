using System;
using System.Collections;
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
            StartCoroutine(Transition(onCompleted));
        }

        public void Disappear(Action onCompleted)
        {
            StartCoroutine(Transition(onCompleted));
        }

        private IEnumerator Transition(Action onCompleted)
        {
            float time = 0f;
            while (time < duration)
            {
                yield return null;
                time += Time.deltaTime;
            }
            onCompleted();
        }
    }
}
