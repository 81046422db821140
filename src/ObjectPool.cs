using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of prefabs from Resources, kept inactive under one container. GetObject hands out an
/// inactive copy, which the caller activates; SetActive(false) gives it back.
/// </summary>
public class ObjectPool {

	private static ObjectPool instance;

	private Transform container;
	private Dictionary<string, GameObject> prefabs;
	private Dictionary<string, List<GameObject>> objects;

	public static ObjectPool GetInstance(){
		if (instance == null) {
			instance = new ObjectPool();
		}
		return instance;
	}

	public void Init(Transform container){
		this.container = container;
		prefabs = new Dictionary<string, GameObject>();
		objects = new Dictionary<string, List<GameObject>>();
	}

	public void RegisterObject(string resourcePath, string name, int count){
		prefabs[name] = Resources.Load<GameObject>(resourcePath);
		objects[name] = new List<GameObject>();
		for (int i = 0; i < count; i++) {
			objects[name].Add(CreateObject(name));
		}
	}

	// when every copy is in use, a new one is made
	public GameObject GetObject(string name){
		foreach (GameObject go in objects[name]) {
			if (go != null && !go.activeSelf) {
				return go;
			}
		}
		GameObject newObject = CreateObject(name);
		objects[name].Add(newObject);
		return newObject;
	}

	private GameObject CreateObject(string name){
		GameObject go = Object.Instantiate(prefabs[name]);
		go.SetActive(false);
		go.transform.SetParent(container, false);
		return go;
	}
}
