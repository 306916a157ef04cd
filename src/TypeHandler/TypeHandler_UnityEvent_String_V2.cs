/*
 * Handles UnityEvent<string> through the one-argument event handler, with string as T.
 */
using UnityEngine;

namespace UMod.Shared.Linker.TypeHandler {
    [LinkTypeHandlerV2(typeof(UnityEngine.Events.UnityEvent<string>), true)]
    internal sealed class TypeHandler_UnityEvent_String_V2 : TypeHandler_UnityEventV2<string>
    {
    }
}
