namespace UMod.Shared.Linker.TypeHandler
{
	/// <summary>
	/// How TypeHandler_UnityObject stores a reference.
	/// </summary>
	internal enum UnityObjectLinkType
	{
		Unsupported,
		GenericUnityObject,
		GameObject,
		NonBehaviourComponent,
		BehaviourComponent,
	}
}
