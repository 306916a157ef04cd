/*
 * Restores a one-argument UnityEvent<T> by giving it one listener per stored persistent call. Each
 * listener is a struct holding the stored call, whose handler passes the raised value to
 * RuntimeInvoke as the single argument.
 */
using UMod.Shared;
using UnityEngine.Events;
using static UMod.Shared.Linker.TypeHandler.TypeHandler_UnityEventBaseV2;

namespace UMod.Shared.Linker.TypeHandler
{
    [System.Serializable]
    internal abstract class TypeHandler_UnityEventV2<T> : TypeHandler_UnityEventBaseV2 {
        protected override void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener) {
            // Invoke target event with one argument
            ModBridge_UnityEventOneArgHandler invokeHandler = new()
            {
                listener = listener
            };
            // When the restored event is not a UnityEvent<T> of this T, no listener is added and
            // nothing is logged.
            if (eventBase is UnityEvent<T> unityEvent) {
                unityEvent.AddListener(invokeHandler.ModRuntimeEventHandler);
            }
        }

        // Needed to solve variable capture issue in closure
        private struct ModBridge_UnityEventOneArgHandler
        {
            public UnityEventListener listener;

            public void ModRuntimeEventHandler(T arg) {
                listener.RuntimeInvoke(arg);
            }
        }

    }
}
