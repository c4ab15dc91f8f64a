// Stand-in helper (no outside API): runs actions after some engine time, for the store and ad stand-ins.
using System;
using System.Collections.Generic;
using UnityEngine;

internal static class StubTimer
{
    static readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();
    static float lastTime;

    static StubTimer() { Host.Tick += Tick; }

    // seconds 0: on the next frame.
    internal static void After(float seconds, Action action)
    {
        CheckReset();
        pending.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
    }

    // Time going back means Host.Reset: what the last run left pending is dropped, what this run asked for kept.
    static void CheckReset()
    {
        if (Time.time < lastTime) pending.Clear();
        lastTime = Time.time;
    }

    static void Tick()
    {
        CheckReset();
        foreach (KeyValuePair<float, Action> p in pending.ToArray())
            if (Time.time > p.Key)
            {
                pending.Remove(p);
                p.Value();
            }
    }
}
