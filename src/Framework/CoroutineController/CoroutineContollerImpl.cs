using System.Collections;
using UnityEngine;
using BrataRen.Framework.SceneAttach;

namespace BrataRen.Framework.CoroutineController {

	/// <summary>
	/// Runs coroutines for code that is not a MonoBehaviour.
	/// </summary>
	public class CoroutineContollerImpl {
		public Coroutine StartCoroutine(IEnumerator routine){
			return SceneAttachment.AttachCoroutine(routine);
		}
	}
}
