/*
 * Restores a parameterless UnityEvent by giving it one listener per stored persistent call. Each
 * listener is a small struct holding the stored call, whose handler forwards the raised event to
 * RuntimeInvoke with no arguments.
 */
using UMod.Shared;
using UnityEngine.Events;
using static UMod.Shared.Linker.TypeHandler.TypeHandler_UnityEventBaseV2;

namespace UMod.Shared.Linker.TypeHandler
{
    [LinkTypeHandlerV2(typeof(UnityEvent), false)]
    internal sealed class TypeHandler_UnityEventV2 : TypeHandler_UnityEventBaseV2 {
        protected override void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener) {
            // Invoke target event with no arguments
            ModBridge_UnityEventNoArgHandler invokeHandler = new()
            {
                listener = listener
            };
            // When the restored event is not a UnityEvent, no listener is added and nothing is
            // logged.
            if (eventBase is UnityEvent unityEvent) {
                unityEvent.AddListener(invokeHandler.ModRuntimeEventHandler);
            }
        }

        // Needed to solve variable capture issue in closure
        private struct ModBridge_UnityEventNoArgHandler
        {
            public UnityEventListener listener;

            public void ModRuntimeEventHandler() {
                listener.RuntimeInvoke();
            }
        }
    }


}
