/*
 * Restores linked mod objects in two passes, a pre-relink that calls PreDeserialize and a relink,
 * and builds link handlers for member types. A relink walks a GameObject hierarchy, including
 * inactive children: dependency components first, then every LinkBehaviourV2, and it then hides
 * the behaviour caches in the inspector. A static set of visited GameObjects blocks re-entry for
 * the length of one top-level RelinkModObject call and is cleared when that call returns.
 * CreateLinkHandler fills the handler registry on first use by scanning the executing assembly for
 * LinkTypeHandlerV2Attribute. A script that throws during either pass is logged as a warning, and
 * the remaining scripts are still processed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker
{
	/// <summary>
	/// It all started with the linker... now it's all legacy
	/// </summary>
	internal static class ModLinkerV2
	{
		public static bool HasInitializedHandlers { get { return initializePerformed; } }

        /// <summary>
        /// One entry per attribute instance, so a type that carries two attributes is registered
        /// twice, once for each handled type.
        /// </summary>
        private static HashSet<ModLinkHandlerV2> handlers = new HashSet<ModLinkHandlerV2>();
		private static bool initializePerformed = false;

		// Prevent stack overflows
		private static HashSet<GameObject> alreadyRelinked = new HashSet<GameObject>();
		
		// For importing from prefabs
		public static void PreRelinkModObject(GameObject go, bool relinkDependencies)
		{
			if (go == null)
				return;

			// Dependencies are pre-relinked before any script, because scripts may need them while
			// deserializing.
			if (relinkDependencies)
			{
				// First initialize dependencies, or serialization might fail
                LinkDependenciesV2[] dependencies = go.GetComponentsInChildren<LinkDependenciesV2>(true);
				foreach (var dependency in dependencies)
					dependency.PreRelinkDependencies();
			}

            // The true argument includes components on inactive children.
            LinkBehaviourV2[] scripts = go.GetComponentsInChildren<LinkBehaviourV2>(true);
			foreach (var script in scripts)
			{
				PreRelinkModScript(script);
			}
		}

        public static void PreRelinkModObject(LinkScriptableObjectV2 target)
		{
            if (target == null)
                return;

			try
			{
				target.PreDeserialize();
			}
			catch (Exception e)
			{
				Log.Warning(typeof(ModLinkerV2), "Failed to pre-relink mod scriptable object (", target, "): ", e);
			}
		}

		/// <summary>
		/// The visited set is cleared only after the whole recursive walk, so nested relinks made
		/// while it runs should call RelinkModObjectInternal and keep the set intact.
		/// </summary>
		public static void RelinkModObject(GameObject go, bool isSceneLink, bool relinkDependencies)
		{
            RelinkModObjectInternal(go, isSceneLink, relinkDependencies);
			alreadyRelinked.Clear();
		}

		/// <summary>
		/// Only the root GameObject passed in is recorded as visited; its children are reached
		/// through GetComponentsInChildren and are not added to the set.
		/// </summary>
		internal static void RelinkModObjectInternal(GameObject go, bool isSceneLink, bool relinkDependencies)
		{
			if (go == null)
				return;

			// Prevent stack overflows, if possible
			if (alreadyRelinked.Contains(go))
				return;

			// Prevent stack overflows, if possible
			alreadyRelinked.Add(go);

			if (relinkDependencies)
			{
				// First initialize dependencies, or serialization might fail
                LinkDependenciesV2[] dependencies = go.GetComponentsInChildren<LinkDependenciesV2>(true);
				foreach (var dependency in dependencies)
				{
					dependency.RelinkDependencies();
					// The dependency component is hidden only after it has been relinked.
					dependency.hideFlags = HideFlags.HideInInspector;
				}
			}

            LinkBehaviourV2[] scripts = go.GetComponentsInChildren<LinkBehaviourV2>(true);
			foreach (var script in scripts)
			{
				RelinkModScript(script, isSceneLink);
			}
			
			// Hide well known internal framework objects
            LinkBehaviourCacheV2[] caches = go.GetComponentsInChildren<LinkBehaviourCacheV2>(true);
			foreach (var lbc in caches)
				lbc.hideFlags = HideFlags.HideInInspector;
		}

        public static void PreRelinkModScript(LinkBehaviourV2 script)
		{
			if (script == null)
				return;

            try
			{
				script.PreDeserialize();
			}
			catch (Exception e)
			{
				Log.Warning(typeof(ModLinkerV2), "Failed to pre-relink mod script (", script, "): ", e);
			}
		}

        public static void RelinkModScript(LinkBehaviourV2 script, bool isSceneLink)
		{
			if (script == null)
				return;

			try
			{
				script.Relink(isSceneLink);
			}
			catch (Exception e)
			{
				Log.Warning(typeof(ModLinkerV2), "Failed to relink mod script (", script, "): ", e);
			}
		}
		
		public static void RelinkModScriptable(LinkScriptableObjectV2 target)
		{
            if (target == null)
                return;

            try
			{
                target.Relink();
			}
			catch (Exception e)
			{
				Log.Warning(typeof(ModLinkerV2), "Failed to relink mod scriptable object (", target, "): ", e);
			}
		}

		/// <summary>
		/// Scene objects use the deferred Destroy. Everything else uses DestroyImmediate with
		/// allowDestroyingAssets set, which Unity requires for objects that are assets.
		/// </summary>
		public static void DestroyModComponent(MonoBehaviour component, bool isSceneLink)
		{
			if (isSceneLink)
			{
				UnityEngine.Object.Destroy(component);
			}
			else
			{
				UnityEngine.Object.DestroyImmediate(component, true);
			}
		}
		
		/// <summary>
		/// The registry is cleared first, so calling this again rebuilds it without keeping stale
		/// entries.
		/// </summary>
		internal static void InitializeHandlers()
		{
			handlers.Clear();

			foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
			{
                // The false argument means only attributes declared on the type itself count, not
                // ones on its base classes.
                if (t.IsDefined(typeof(LinkTypeHandlerV2Attribute), false))
				{
                    object[] attributes = t.GetCustomAttributes(typeof(LinkTypeHandlerV2Attribute), false);
					foreach (object attrib in attributes)
					{
                        LinkTypeHandlerV2Attribute handlerAttrib = attrib as LinkTypeHandlerV2Attribute;

                        if (handlerAttrib == null)
						{
							// This isn't a LinkTypeHandlerV2Attribute
							continue;
						}
						
						handlers.Add(new ModLinkHandlerV2()
						{
							attribute = handlerAttrib,
							linkerType = t
						});
					}
				}
			}

			initializePerformed = true;
		}

		// Should be called after succesful prelinking
		internal static LinkMemberV2 CreateLinkHandler(LinkBehaviourV2 behaviour, LinkScriptableObjectV2 scriptable, Type linkedType, bool isClassInstance = false)
		{
			// Lazy registration: the first call builds the registry, and later calls reuse it.
			if (!initializePerformed) InitializeHandlers();
			LinkMemberV2 linkHandler = null;
			
			// Will not be array if it's an instance member
			if (!isClassInstance)
			{
                // Arrays
                if (linkedType.IsArray || LinkArrayV2.IsGenericList(linkedType))
                {
                    // Arrays and generic lists take LinkArrayV2 before any registered handler is
                    // considered.
                    linkHandler = new LinkArrayV2();
                }
				
				if (linkHandler == null)
				{
					bool foundExact = false;
					List<ModLinkHandlerV2> possibleHandlers = new List<ModLinkHandlerV2>();
					
					// An exact type match wins at once. Handlers flagged HandleInherited whose
					// type is a base of linkedType are only collected as candidates, for example a
					// handler for a base class with the flag on.
					foreach (ModLinkHandlerV2 handler in handlers)
					{
						if (handler.attribute.HandledType == linkedType)
						{
							linkHandler = (LinkMemberV2)Activator.CreateInstance(handler.linkerType);
							foundExact = true;
							break;
						}
						else if (handler.attribute.HandleInherited)
						{
							if (handler.attribute.HandledType.IsAssignableFrom(linkedType))
							{
								possibleHandlers.Add(handler);
							}
						}
					}
					
					if (!foundExact)
					{
						if (possibleHandlers.Count > 0)
						{
							// The first candidate is taken in HashSet enumeration order, not the
							// closest base type.
							linkHandler = (LinkMemberV2)Activator.CreateInstance(possibleHandlers[0].linkerType);
						}
					}
				}
			}

			if (linkHandler == null)
			{
				// The fallback: classes and non-primitive structs get LinkInstanceV2, while a
				// primitive with no registered handler gets no handler and null is returned.
				if (linkedType.IsClass || (linkedType.IsValueType && !linkedType.IsPrimitive))
				{
                    linkHandler = new LinkInstanceV2();
				}
			}

			// Both owners are assigned, even when one of them is null.
			if (linkHandler != null)
			{
				linkHandler.Behaviour = behaviour;
				linkHandler.Scriptable = scriptable;
			}

			return linkHandler;
		}
	}
}
