namespace UMod.Shared.TypeHandler {
    /// <summary>
    /// How TypeHandler_UnityObjectV2 stores a reference.
    /// </summary>
    internal enum UnityObjectLinkTypeV2 {
        Unsupported,
        GenericUnityObject,
        GameObject,
        NonBehaviourComponent,
        BehaviourComponent,
    }
}
