// Stand-in for the LeanTween library (not the real one): only delayed calls, counted down on the
// frame loop by one hidden object, and cancelled by id.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LTDescr
{
    public int id;
    internal float delay;
    internal Action callback;
}

public class LeanTween : MonoBehaviour
{
    private static LeanTween instance;
    private static int lastId;
    private static readonly List<LTDescr> pending = new List<LTDescr>();

    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        if (instance == null)
        {
            pending.Clear();
            instance = new GameObject("~LeanTween").AddComponent<LeanTween>();
        }
        var descr = new LTDescr { id = ++lastId, delay = delayTime, callback = callback };
        pending.Add(descr);
        return descr;
    }

    public static void cancel(int id)
    {
        pending.RemoveAll(d => d.id == id);
    }

    private void Update()
    {
        foreach (LTDescr descr in pending.ToArray())
        {
            descr.delay -= Time.deltaTime;
            if (descr.delay <= 0f && pending.Remove(descr))
            {
                descr.callback();
            }
        }
    }
}
