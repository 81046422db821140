using System;
using System.Collections;
using UnityEngine;
using BrataRen.Framework.SceneAttach;

public static class Util {

	// Unix time in seconds, UTC
	public static long GetTime(){
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	// calls action once the given seconds have passed on the frame loop
	public static void DelayedCall(float seconds, Action action){
		SceneAttachment.AttachCoroutine(WaitSeconds(seconds, action));
	}

	// calls action after the given number of frames
	public static void FrameDelayedCall(int frames, Action action){
		SceneAttachment.AttachCoroutine(WaitFrames(frames, action));
	}

	// x of the main camera's bottom left corner
	public static float GetBottomXBoundaryOfMainCamera(){
		Camera camera = Camera.main;
		return camera.transform.position.x - camera.orthographicSize * camera.aspect;
	}

	private static IEnumerator WaitSeconds(float seconds, Action action){
		float time = 0f;
		while (time < seconds) {
			yield return null;
			time += Time.deltaTime;
		}
		action();
	}

	private static IEnumerator WaitFrames(int frames, Action action){
		for (int i = 0; i < frames; i++) {
			yield return null;
		}
		action();
	}
}
