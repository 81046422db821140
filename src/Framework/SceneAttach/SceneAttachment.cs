using System.Collections;
using UnityEngine;

namespace BrataRen.Framework.SceneAttach {

	/// <summary>
	/// Runs coroutines for code that is not on a scene object, on one lasting hidden object.
	/// </summary>
	public static class SceneAttachment {

		private class Attachment : MonoBehaviour {}

		private static Attachment attachment;

		public static Coroutine AttachCoroutine(IEnumerator routine){
			if (attachment == null) {
				attachment = new GameObject("SceneAttachment").AddComponent<Attachment>();
			}
			return attachment.StartCoroutine(routine);
		}
	}
}
