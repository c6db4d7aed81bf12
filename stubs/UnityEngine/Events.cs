// A plain stand-in for the Unity engine: UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new List<Delegate>();
    }

    /// <summary>
    /// Unity's UnityEvent also has AddListener, RemoveListener and serialized persistent calls.
    /// This stub has none of these, so listeners go straight into the internal list.
    /// </summary>
    public class UnityEvent<T0> : UnityEventBase
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
