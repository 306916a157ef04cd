// Stand-in for the Unity engine: UnityEvents. Persistent calls are only stored, where the engine's
// serializer keeps them; Invoke calls the runtime listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

        public int GetPersistentEventCount() => m_PersistentCalls.calls.Count;

        public Object GetPersistentTarget(int index) => m_PersistentCalls.GetListener(index).target;

        public string GetPersistentMethodName(int index) => m_PersistentCalls.GetListener(index).methodName;

        /// <summary>
        /// Adds a persistent call as the inspector does, with an optional stored argument (an
        /// Object, int, float, string or bool); without one the call takes what the event raises.
        /// </summary>
        public void AddPersistentCall(Object target, string methodName, object argument = null)
        {
            var arguments = new ArgumentCache();
            var mode = PersistentListenerMode.EventDefined;
            switch (argument)
            {
                case Object value: arguments.m_ObjectArgument = value; mode = PersistentListenerMode.Object; break;
                case int value: arguments.m_IntArgument = value; mode = PersistentListenerMode.Int; break;
                case float value: arguments.m_FloatArgument = value; mode = PersistentListenerMode.Float; break;
                case string value: arguments.m_StringArgument = value; mode = PersistentListenerMode.String; break;
                case bool value: arguments.m_BoolArgument = value; mode = PersistentListenerMode.Bool; break;
            }
            m_PersistentCalls.calls.Add(new PersistentCall { target = target, methodName = methodName, m_Mode = mode, m_Arguments = arguments });
        }
    }

    /// <summary>
    /// Which argument a persistent call is saved with: the one the event raises, none, or a stored one.
    /// </summary>
    public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

    internal sealed class PersistentCallGroup
    {
        internal readonly List<PersistentCall> calls = new List<PersistentCall>();

        public PersistentCall GetListener(int index) => calls[index];
    }

    internal sealed class PersistentCall
    {
        internal Object target;
        internal string methodName;
        internal PersistentListenerMode m_Mode;
        internal ArgumentCache m_Arguments;
    }

    internal sealed class ArgumentCache
    {
        internal Object m_ObjectArgument;
        internal int m_IntArgument;
        internal float m_FloatArgument;
        internal string m_StringArgument;
        internal bool m_BoolArgument;
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
                listener();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray())
                listener(arg0);
        }
    }
}
