/*
 * Handles fields of exactly UnityEvent. Each stored listener is wrapped in a small struct whose
 * parameterless method is added as a runtime listener and forwards each invocation to
 * RuntimeInvoke with no arguments. The type check skips any event object that is not a UnityEvent.
 */
using UnityEngine.Events;

namespace UMod.Shared.Linker.TypeHandler
{
	[LinkTypeHandler(typeof(UnityEvent), false)]
	internal sealed class TypeHandler_UnityEvent : TypeHandler_UnityEventBase
	{
        private struct ModBridge_UnityEventNoArgHandler
        {
            public UnityEventListener listener;

            public void ModRuntimeEventHandler()
            {
                listener.RuntimeInvoke();
            }
        }

        protected override void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener)
		{
			var bridge = new ModBridge_UnityEventNoArgHandler() { listener = listener };

			if (eventBase is UnityEvent)
                (eventBase as UnityEvent).AddListener(bridge.ModRuntimeEventHandler);
		}
	}
}
