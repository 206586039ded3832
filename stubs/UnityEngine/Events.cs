// Part of the stand-in for the Unity engine (not Unity's code): UnityEvent and UnityAction.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase
    {
        // Calls set in views (target and method name); Instantiate copies them with the targets mapped to the clones.
        List<Object> mTargets = new List<Object>();
        List<string> mMethods = new List<string>();
        internal void AddPersistentCall(Object target, string methodName) { mTargets.Add(target); mMethods.Add(methodName); }
        protected void InvokePersistent()
        {
            for (int i = 0; i < mTargets.Count; i++)
                if (mTargets[i] != null) ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), mTargets[i], mMethods[i]))();
        }
    }

    public class UnityEvent : UnityEventBase
    {
        UnityAction mListeners;
        public void AddListener(UnityAction call) { mListeners += call; }
        public void Invoke()
        {
            InvokePersistent();
            mListeners?.Invoke();
        }
    }
}
