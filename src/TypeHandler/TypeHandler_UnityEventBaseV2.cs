using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UMod.Shared.Linker.TypeHandler {
    /// <summary>
    /// This persists an event as its type plus one listener record per persistent call. On restore
    /// it rebuilds the event and wires runtime listeners to it.
    /// </summary>
    [Serializable]
    internal abstract class TypeHandler_UnityEventBaseV2 : LinkHandlerV2<UnityEventBase>
    {
        [SerializeField]
        protected UnityEventListener[] listeners;
        [SerializeField]
        private TypeReference eventTypeReference = default;

        protected abstract void RegisterEventListener(UnityEventBase eventBase, UnityEventListener listener);

        /// <summary>
        /// Reading builds a new event and registers listeners every time. Writing replaces all
        /// stored listeners.
        /// </summary>
        protected override UnityEventBase PersistentValue {
            get => DeserializeEvent();
            set => SerializeEvent(value);
        }

        /// <summary>
        /// Each listener's target handler is exposed so the linker treats referenced objects as
        /// dependents. Listeners without a target add nothing.
        /// </summary>
        public override IEnumerable<LinkMemberV2> Members
        {
            get 
            {
                for (int i = 0; i < listeners.Length; i++) {
                    UnityEventListener listener = listeners[i];

                    // Let any unity objects know they are a dependent object
                    if (listener.targetObjectHandler != null) {
                        yield return listener.targetObjectHandler;
                    }
                }
            }
        }

        private void SerializeEvent(UnityEventBase e) {
            // Resolve type reference
            eventTypeReference = new TypeReference(e.GetType());

            // Get precount of listeners
            int persistentCount = e.GetPersistentEventCount();
            listeners = new UnityEventListener[persistentCount];

            // Cannot access members without reflection
            FieldInfo persistentCallsField = typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.NonPublic | BindingFlags.Instance);
            // If the private field is absent this yields null, and every listener keeps default
            // arguments: null object and string, 0, 0f and false.
            object persistentCalls = persistentCallsField?.GetValue(e);

            for (int i = 0; i < listeners.Length; i++) {
                // Create argument
                EventArgument eventArgument = new EventArgument();

                // Get persistent call
                if (persistentCalls != null) {
                    MethodInfo getListenerMethod = persistentCalls.GetType().GetMethod("GetListener", new Type[] { typeof(int) });
                    object persistentCall = getListenerMethod?.Invoke(persistentCalls, new object[] { i });

                    // Get arguments for this call
                    if (persistentCall != null) {
                        // The listener mode tells which overload and stored argument the call was
                        // saved with.
                        object mode = persistentCall.GetType().GetField("m_Mode", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(persistentCall);
                        eventArgument.mode = mode != null ? Convert.ToInt32(mode) : 0;

                        FieldInfo argumentsField = persistentCall.GetType().GetField("m_Arguments", BindingFlags.NonPublic | BindingFlags.Instance);
                        object arguments = argumentsField?.GetValue(persistentCall);

                        // Get argument values
                        if (arguments != null) {
                            Type argType = arguments.GetType();

                            // A missing private field makes its null unbox throw. The catch logs
                            // it, and arguments already read keep their values.
                            try {
                                eventArgument.objectArgument = (UnityEngine.Object)argType.GetField("m_ObjectArgument", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(arguments);
                                eventArgument.intArgument = (int)argType.GetField("m_IntArgument", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(arguments);
                                eventArgument.floatArgument = (float)argType.GetField("m_FloatArgument", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(arguments);
                                eventArgument.stringArgument = (string)argType.GetField("m_StringArgument", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(arguments);
                                eventArgument.boolArgument = (bool)argType.GetField("m_BoolArgument", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(arguments);
                            }
                            catch (Exception ex) {
                                Log.Warning(this, "Exception while serializing event persistent aguments. Some events may not function correctly: " + ex);
                            }
                        }
                    }
                }

                // Listener i mirrors persistent call i, keeping target, method name and argument
                // in the event's own order.
                listeners[i] = new UnityEventListener
                {
                    TargetObject = e.GetPersistentTarget(i),
                    targetMethod = e.GetPersistentMethodName(i),
                    argument = eventArgument,
                };
            }
        }

        /// <summary>
        /// The event instance comes from the stored type reference, not from Unity's serializer. If
        /// it is not a UnityEventBase, no listener is registered and null is returned.
        /// </summary>
        private UnityEventBase DeserializeEvent() {
            // We can restore the this event without UnityEngine
            UnityEventBase evt = eventTypeReference.RequestLinkInstance(Identity) as UnityEventBase;

            // Iterate listeners
            for (int i = 0; i < listeners.Length; i++) {
                UnityEventListener listener = listeners[i];

                // Register with the event
                RegisterEventListener(evt, listener);
            }

            return evt;
        }

        [Serializable]
        protected class UnityEventListener {
            public string targetMethod;

            public EventArgument argument;

            /// <summary>
            /// The target lives in a nested object handler created on first assignment. With no
            /// handler the getter returns null.
            /// </summary>
            public UnityEngine.Object TargetObject {
                get {
                    if (targetObjectHandler == null) {
                        return null;
                    }
                    return targetObjectHandler.Deserialize(typeof(UnityEngine.Object)) as UnityEngine.Object;
                }

                set {
                    if (targetObjectHandler == null) {
                        targetObjectHandler = new TypeHandler_UnityObjectV2();
                    }
                    targetObjectHandler.Serialize(typeof(UnityEngine.Object), value);
                }
            }

            public TypeHandler_UnityObjectV2 targetObjectHandler = null;

            /// <summary>
            /// A missing or destroyed target ends the call silently, while a missing method is
            /// logged. A call saved with a stored argument gets that argument; otherwise, when the
            /// method's parameter count matches the raised arguments they are passed through, and
            /// when it does not, arguments come from the stored persistent argument.
            /// </summary>
            public void RuntimeInvoke(params object[] args) {
                // No target
                UnityEngine.Object targetObject = TargetObject;
                if (targetObject == null) {
                    return;
                }

                // No invocation when invalid method
                Type messageTargetType = targetObject.GetType();

                // Get argument types for method matching; a null argument has no type
                Type[] argumentTypes = new Type[args.Length];
                for (int i = 0; i < argumentTypes.Length; i++) {
                    argumentTypes[i] = args[i]?.GetType();
                }

                // Unity's listener modes Object to Bool name the type of the stored argument
                Type storedType = (PersistentListenerMode)argument.mode switch {
                    PersistentListenerMode.Object => typeof(UnityEngine.Object),
                    PersistentListenerMode.Int => typeof(int),
                    PersistentListenerMode.Float => typeof(float),
                    PersistentListenerMode.String => typeof(string),
                    PersistentListenerMode.Bool => typeof(bool),
                    _ => null
                };
                if (storedType != null) {
                    argumentTypes = new Type[] { storedType };
                }

                // Get target METHOD
                MethodInfo method = FindTargetMethod(messageTargetType, targetMethod, argumentTypes);
                if (method == null) {
                    Log.Error(this, "Failed to invoke runtime event handler");
                    return;
                }

                // Get parameter count of target method
                ParameterInfo[] methodParams = method.GetParameters();
                // For example, a UnityEvent<float> raised with 2.5 that calls a parameterless
                // method passes an empty array. A one-int method on a plain UnityEvent gets the
                // stored intArgument.
                if (methodParams.Length != args.Length || storedType != null) {
                    // Build arguments from persistent invocation
                    args = new object[methodParams.Length];
                    for (int i = 0; i < methodParams.Length; i++) {
                        // Object and string slots stay null when nothing was stored, and any other
                        // parameter type is passed null.
                        if (typeof(UnityEngine.Object).IsAssignableFrom(methodParams[i].ParameterType)) {
                            // Unity object
                            if(argument.objectArgument != null) {
                                args[i] = argument.objectArgument;
                            }
                        }
                        else if (methodParams[i].ParameterType == typeof(string)) {
                            // String
                            if (argument.stringArgument != null) {
                                args[i] = argument.stringArgument;
                            }
                        }
                        else if (methodParams[i].ParameterType == typeof(int)) {
                            // Int
                            args[i] = argument.intArgument;
                        }
                        else if (methodParams[i].ParameterType == typeof(float)) {
                            args[i] = argument.floatArgument;
                        }
                        else if (methodParams[i].ParameterType == typeof(bool)) {
                            args[i] = argument.boolArgument;
                        }
                        else
                        {
                            args[i] = null;
                        }
                    }
                }

                // Invoke the method
                method.Invoke(targetObject, args);
            }

            /// <summary>
            /// This is a shared scratch list, cleared on every search, so its contents are valid
            /// only until the next call.
            /// </summary>
            private static List<MethodInfo> potentialMethods = new List<MethodInfo>();

            /// <summary>
            /// Generic methods and methods with more than one parameter are never candidates. A
            /// single remaining candidate wins whatever its parameter type; among several, the one
            /// taking the call's argument type comes first.
            /// </summary>
            private MethodInfo FindTargetMethod(Type type, string methodName, Type[] argumentTypes) {
                // Cache type methods
                potentialMethods.Clear();
                MethodInfo[] methods = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy);

                // Search potential target by name
                for (int i = 0; i < methods.Length; i++) {
                    if (methods[i].Name == methodName) {
                        //  Let unity filter by generic parameters
                        if (methods[i].IsGenericMethod) {
                            continue;
                        }
                        potentialMethods.Add(methods[i]);
                    }
                }

                // Remove all methods with more than 1 parameter
                for (int i = 0; i < potentialMethods.Count; i++) {
                    if (potentialMethods[i].GetParameters().Length > 1) {
                        potentialMethods.RemoveAt(i);
                        // Step back so the element shifted into this slot is checked too.
                        i--;
                    }
                }

                if(potentialMethods.Count == 0) {
                    return null;
                } 
                else if(potentialMethods.Count == 1) {
                    return potentialMethods[0];
                }

                // Get target method which takes the argument the call passes
                foreach (MethodInfo candidate in potentialMethods) {
                    ParameterInfo[] methodParams = candidate.GetParameters();
                    if (argumentTypes.Length == 1 && methodParams.Length == 1 && methodParams[0].ParameterType.IsAssignableFrom(argumentTypes[0])) {
                        return candidate;
                    }
                }

                // Get target method which accepts the first argument we can pass
                foreach (MethodInfo candidate in potentialMethods) {
                    ParameterInfo[] methodParams = candidate.GetParameters();
                    if (methodParams.Length == 0) {
                        return candidate;
                    }

                    Type paramType = methodParams[0].ParameterType;
                    if (paramType == typeof(void) || paramType == typeof(UnityEngine.Object) || paramType == typeof(int) || paramType == typeof(float) || paramType == typeof(string) || paramType == typeof(bool)) {
                        return candidate;
                    }
                }

                return null;
            }
        }

        [Serializable]
        internal class EventArgument {
            public UnityEngine.Object objectArgument;
            public string stringArgument;
            public int intArgument;
            public float floatArgument;
            public bool boolArgument;
            public int mode;
        }

    }
}
