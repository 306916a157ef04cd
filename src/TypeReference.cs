/*
 * Serializable description of a type, made of its full name and an assembly name, that is used to
 * rebuild the Type or to request an instance of it. The assembly name comes from the static
 * onLinkAssembly hook and instances come from onLinkRequest, both called through ModEvent.Invoke.
 * Equals and GetHashCode both compare TypeString, so two references with the same name and
 * assembly are interchangeable as dictionary or set keys.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker
{
	/// <summary>
	/// Holds type-specific link information
	/// This is to avoid modifying the ModIO managed assembly
	/// </summary>
	[Serializable]
	internal sealed class TypeReference
	{
        public static Func<Type, Assembly> onLinkAssembly;
        public static Func<ModIdentity, TypeReference, object> onLinkRequest;

		/// <summary>
		/// Private and without SerializeField, so Unity does not persist it; RequestLinkInstance is
		/// what sets it.
		/// </summary>
		private GameObject targetObject = null;
		
		public GameObject Target { get { return targetObject; } }
		
		[SerializeField]
		private string assemblyName				= "Undefined";

		[SerializeField]
		private string scriptName					= "Undefined";

		[SerializeField]
		private bool isMonobehaviour			= true;


		public string ScriptName { get { return scriptName; } }
		public string TypeString { get { return string.Format("{0}, {1}", scriptName, assemblyName); } }
		/// <summary>
		/// Type.GetType returns null when the type cannot be found, for example for the unset
		/// string "Undefined, Undefined".
		/// </summary>
		public Type ReferenceType { get { return Type.GetType(TypeString); } }
		/// <summary>
		/// A substring test: true when the stored assembly name contains the simple name of the
		/// assembly that defines UnityEngine.Object.
		/// </summary>
		public bool IsUnityType { get { return assemblyName.Contains(typeof(UnityEngine.Object).Assembly.GetName().Name); } }
		public bool IsMonoBehaviour { get { return isMonobehaviour; } }

		public TypeReference() { }

		public TypeReference(Type type)
		{
			scriptName = type.FullName;
            // True for any UnityEngine.Object subtype, such as a ScriptableObject, not just for
            // MonoBehaviours.
            isMonobehaviour = typeof(UnityEngine.Object).IsAssignableFrom(type);

            Assembly assembly = ModEvent.Invoke<Assembly, Type>(onLinkAssembly, type);
            // If the hook yields no assembly, the name stays "Undefined" and ReferenceType cannot
            // resolve the type.
            if (assembly != null)
                assemblyName = assembly.FullName;
		}

		/// <summary>
		/// Request a link instance via the mod IO manager
		/// </summary>
		/// <param name="identity"></param>
		/// <param name="go"></param>
		/// <returns></returns>
		public object RequestLinkInstance(ModIdentity identity, GameObject go = null)
		{
			// The target is stored before the hook runs, so the request handler can read it
			// through Target.
			targetObject = go;
            return ModEvent.Invoke<object, ModIdentity, TypeReference>(onLinkRequest, identity, this);
		}
		
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			TypeReference aRefObj = obj as TypeReference;
			if (aRefObj == null)
				return false;

			// They're the same if the type strings match
			return TypeString == aRefObj.TypeString;
		}
		
		public override int GetHashCode()
		{
			return TypeString.GetHashCode();
		}
		
		public override string ToString()
		{
			return TypeString;
		}
	}
}
