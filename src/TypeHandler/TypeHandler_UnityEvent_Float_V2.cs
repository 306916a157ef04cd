/*
 * Handles UnityEvent<float> through the one-argument event handler, with float as T.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(UnityEngine.Events.UnityEvent<float>), true)]
    internal sealed class TypeHandler_UnityEvent_Float_V2 : TypeHandler_UnityEventV2<float>
    {
    }
}
