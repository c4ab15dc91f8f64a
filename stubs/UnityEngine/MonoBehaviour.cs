// Stands in for the Unity engine: MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Awake/Start/Update and the other messages are found by reflection (private ones too), so this
    /// class declares none of them.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        // Runs the routine at once up to its first yield.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, root = routine };
            c.stack.Push(routine);
            Host.routines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) routine.done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Host.routines) { if (c.owner == this && c.root == routine) c.done = true; }
        }
        public void StopAllCoroutines() { Host.StopRoutines(this); }

        public void Invoke(string methodName, float time)
        {
            Host.invokes.Add(new Host.Pending { owner = this, method = methodName, at = Host.now + time });
        }
        public void CancelInvoke(string methodName)
        {
            Host.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting { get { return false; } }
        // Called when a routine yields this instruction.
        internal virtual void Begin() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float seconds;
        double until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
        internal override void Begin() { until = Host.now + seconds; }
        internal override bool KeepWaiting { get { return Host.now < until - 1e-6; } }
    }

    /// <summary>
    /// A running routine; a nested IEnumerator runs on its stack, and yielding a Coroutine waits for its end.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal YieldInstruction wait;
        internal bool done;
        internal int frame;

        internal Coroutine() { }
        internal override bool KeepWaiting { get { return !done; } }

        internal void Step()
        {
            frame = Host.frame;
            wait = null;
            while (!done)
            {
                var e = stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogError(ex.ToString()); Finish(); return; }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Finish();
                    continue;
                }
                if (e.Current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = e.Current as YieldInstruction;
                if (wait != null) wait.Begin();
                return;
            }
        }

        // A routine waiting for this one goes on in the same frame.
        void Finish()
        {
            done = true;
            foreach (var c in Host.routines.ToArray()) { if (c.wait == this && !c.done) c.Step(); }
        }
    }
}
