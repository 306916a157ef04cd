/*
 * Concrete handlers for UnityEvent<float>, UnityEvent<int>, UnityEvent<bool> and
 * UnityEvent<string>, registered with the inherited flag so subclasses of those closed types use
 * them too. Their shared generic base wraps each stored listener in a one-argument struct bridge.
 * The bridge forwards the raised value to RuntimeInvoke, which then prefers an overload that
 * accepts that value.
 */
using UnityEngine.Events;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(UnityEvent<float>), true)]
	internal sealed class TypeHandler_UnityEvent_Float_ : TypeHandler_UnityEvent<float>
	{}

	[LinkTypeHandler(typeof(UnityEvent<int>), true)]
	internal sealed class TypeHandler_UnityEvent_Int_ : TypeHandler_UnityEvent<int>
	{}

    [LinkTypeHandler(typeof(UnityEvent<bool>), true)]
    internal sealed class TypeHandler_UnityEvent_Bool_ : TypeHandler_UnityEvent<bool>
    { }

    [LinkTypeHandler(typeof(UnityEvent<string>), true)]
	internal sealed class TypeHandler_UnityEvent_String_ : TypeHandler_UnityEvent<string>
	{ }

	[System.Serializable]
	internal abstract class TypeHandler_UnityEvent<T> : TypeHandler_UnityEventBase
	{
		private struct ModBridge_UnityEventOneArgHandler
		{
			public UnityEventListener listener;

			public void ModRuntimeEventHandler(T arg)
			{
				listener.RuntimeInvoke(arg);
            }
        }
		protected override void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener)
        {
			var bridge = new ModBridge_UnityEventOneArgHandler() { listener = listener };

			// A subclass of UnityEvent<T> passes this check; any other event object gets no
			// listener.
			if (eventBase is UnityEvent<T>)
				(eventBase as UnityEvent<T>).AddListener(bridge.ModRuntimeEventHandler);
        }
	}
}
