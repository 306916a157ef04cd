/*
 * Handles UnityEvent<bool> through the one-argument event handler, with bool as T.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(UnityEngine.Events.UnityEvent<bool>), true)]
    internal sealed class TypeHandler_UnityEvent_Bool_V2 : TypeHandler_UnityEventV2<bool>
    {
    }
}
