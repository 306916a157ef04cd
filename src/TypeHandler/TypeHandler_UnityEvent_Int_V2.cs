/*
 * Handles UnityEvent<int> through the one-argument event handler, with int as T.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(UnityEngine.Events.UnityEvent<int>), true)]
    internal sealed class TypeHandler_UnityEvent_Int_V2 : TypeHandler_UnityEventV2<int>
    {
    }
}
