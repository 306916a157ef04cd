/*
 * Abstract base for UnityEvent link handlers. Storing an event records its type and, for each
 * persistent listener, the target object (kept through a nested TypeHandler_UnityObject) and the
 * method name. Reading asks TypeReference.RequestLinkInstance for a new event of the recorded type
 * and attaches every stored listener as a runtime listener through the subclass's
 * RegisterEventListener. When the event fires, a listener resolves its target, uses reflection to
 * pick a method overload by name and argument type, and invokes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityObject = UnityEngine.Object;

namespace UMod.Shared.Linker.TypeHandler
{
	[Serializable]
	internal abstract class TypeHandler_UnityEventBase : LinkHandler<UnityEventBase>
	{
        [Serializable]
		protected class UnityEventListener
		{
            /// <summary>
            /// Static scratch list shared by every listener; it is cleared at the start of each
            /// lookup, and its contents are meaningful only until that lookup returns.
            /// </summary>
            private static List<MethodInfo> potentialMethods = new List<MethodInfo>();

            public TypeHandler_UnityObject targetObjectHandler = null;
			public string targetMethod = null;
            
            /// <summary>
            /// Each read deserializes the target again through the handler. The setter creates that
            /// handler on first use with ScriptableObject.CreateInstance and then stores the object
            /// in it.
            /// </summary>
            public UnityObject TargetObject
			{
				get
				{
                    if (targetObjectHandler == null)
						return null;

                    return targetObjectHandler.Deserialize(typeof(UnityObject)) as UnityObject;
				}

				set
				{
                    if (targetObjectHandler == null)
                        targetObjectHandler = ScriptableObject.CreateInstance<TypeHandler_UnityObject>();

                    targetObjectHandler.Serialize(typeof(UnityObject), value);
				}
			}

			public void RuntimeInvoke(params object[] args)
			{
                UnityObject targetObject = TargetObject;
				// An unset target, or one Unity reports as destroyed, makes the invocation a
				// silent no-op.
				if (targetObject == null)
					return;

                var targetType = targetObject.GetType();
				var argsType = new Type[args.Length];

				// A null argument has no type, so it picks no overload by type.
				for (int i = 0; i < argsType.Length; i++)
					argsType[i] = args[i]?.GetType();

                MethodInfo target = FindTargetMethod(targetType, targetMethod, argsType);

                if (target == null)
                {
                    Log.Error(this, "Failed to invoke runtime event handler");
                    return;
                }

                // Examples: a method with no parameters raised with one float gets an empty
                // argument array, and a one-parameter method raised with no arguments is called
                // with null.
                var parameters = target.GetParameters();
                // If the parameter count does not match, all arguments are replaced with nulls. A
                // value-type parameter then gets its default value from Invoke.
                if (parameters.Length != args.Length)
                {
                    // Fill it with nulls to fit the given arg count
                    args = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++) args[i] = null;
                }

				target.Invoke(targetObject, args);
			}

            /// <summary>
            /// Example: a target with OnValue(int) and OnValue(string) raised with the int 3 gets
            /// OnValue(int) from the first loop. Raised with the float 1.5, neither overload
            /// accepts it, so the second loop returns whichever of the two was found first.
            /// </summary>
            private MethodInfo FindTargetMethod(Type type, string methodName, Type[] argsType)
            {
                potentialMethods.Clear();
                // With NonPublic, private methods declared on base classes are not returned; only
                // those of the target's own type are included.
                var methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                for (int i = 0; i < methods.Length; i++)
                {
                    var method = methods[i];
                    if (method.Name == methodName)
                    {
                        // Generic methods are skipped because no type arguments are available to
                        // close them.
                        if (method.IsGenericMethod)
                            continue;

                        potentialMethods.Add(method);
                    }
                }

                // Remove attempts with more than 1 arg since we don't support them anyway
                for (int i = potentialMethods.Count - 1; i >= 0; i--)
                    if (potentialMethods[i].GetParameters().Length > 1)
                        potentialMethods.RemoveAt(i);

                if (potentialMethods.Count == 0) return null;
                // With several overloads, the one taking the raised argument is preferred, then a
                // parameterless one or one taking void, Object, int, float, string or bool, in the
                // order they were found.
                if (potentialMethods.Count == 1) return potentialMethods[0];
                foreach (var overload in potentialMethods)
                {
                    var parameters = overload.GetParameters();
                    // For a null argument argsType[0] is null, and IsAssignableFrom(null) returns
                    // false, so this pass is skipped.
                    if (argsType.Length == 1 && parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argsType[0]))
                        return overload;
                }
                // Chances are there are multiple overloads of the same name.
                foreach (var overload in potentialMethods)
                {
                    var parameters = overload.GetParameters();
                    if (parameters.Length == 0) return overload;

                    var paramType = parameters[0].ParameterType;
                    if (paramType == typeof(void) || paramType == typeof(UnityObject) || paramType == typeof(int) || paramType == typeof(float) || paramType == typeof(string) || paramType == typeof(bool))
                    {
                        return overload;
                    }
                }
                // No usable overload: RuntimeInvoke logs an error and calls nothing.
                return null;
            }
        }

		protected abstract void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener);

        /// <summary>
        /// One entry per persistent listener, in the same index order as on the source event.
        /// </summary>
        [SerializeField]
        protected UnityEventListener[] listeners;

        /// <summary>
        /// Every read builds a new event instance and registers all listeners on it again. Every
        /// write replaces the stored type and listener array.
        /// </summary>
        protected override UnityEventBase PersistentValue
        {
            get
            {
                return DeserializeEvent();
            }

            set
            {
                SerializeEvent(value);
            }
        }

        [SerializeField]
        private TypeReference eventTypeReference = null;

        /// <summary>
        /// GetPersistentEventCount counts only inspector-configured listeners, so listeners added
        /// at runtime are not stored; an event with two persistent listeners yields an array of
        /// two.
        /// </summary>
        private void SerializeEvent(UnityEventBase e)
        {
			// The exact runtime type is kept, so a subclass of UnityEvent<T> is rebuilt as that
			// subclass.
			eventTypeReference = new TypeReference(e.GetType());
			int count = e.GetPersistentEventCount();

			listeners = new UnityEventListener[count];
			for (int i = 0; i < listeners.Length; i++)
			{
				listeners[i] = new UnityEventListener()
				{
					TargetObject = e.GetPersistentTarget(i),
					targetMethod = e.GetPersistentMethodName(i)
				};
			}
        }
        private UnityEventBase DeserializeEvent()
        {
            // The event is requested for behaviour.Identity. If the request yields null or another
            // event type, the type checks in the shown RegisterEventListener overrides add no
            // listener, and the method returns that result unchanged.
            var target = eventTypeReference.RequestLinkInstance(behaviour.Identity) as UnityEventBase;

            for (int i = 0; i < listeners.Length; i++)
            {
                var listener = listeners[i];

                RegisterEventListener(target, listener);
            }
            return target;
        }
    }
}
