using System.Collections;
using UnityEngine;

/// <summary>
/// Runs target as a coroutine on owner; coroutine can be waited on, and result holds the last
/// value target yielded.
/// </summary>
public class CoroutineWithData {
	public Coroutine coroutine { get; private set; }
	public object result;

	private IEnumerator target;

	public CoroutineWithData(MonoBehaviour owner, IEnumerator target){
		this.target = target;
		this.coroutine = owner.StartCoroutine(Run());
	}

	private IEnumerator Run(){
		while (target.MoveNext()) {
			result = target.Current;
			yield return result;
		}
	}
}
