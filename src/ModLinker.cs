/*
 * Restores mod objects in two passes and picks the link handler type used to save each value. A
 * pre-relink pass lets every LinkBehaviour under a game object, inactive ones included, prepare
 * its instances, and the relink pass then restores them. A failure in one script is logged without
 * stopping the others. Handler types come from LinkTypeHandlerAttribute on types in the executing
 * assembly and are gathered into a shared static set on the first CreateLinkHandler call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UMod.Shared.Linker {
    static class ModLinker {
        static HashSet<ModLinkHandler> handlers = new HashSet<ModLinkHandler>();
        static bool initializePerformed = false;

        public static bool HasInitializedHandlers {
            get { return initializePerformed; }
        }

        public static void PreRelinkModObject(GameObject go, bool relinkDependencies) {
            if (go == null) return;
            if (relinkDependencies) {
                var dependencies = go.GetComponentsInChildren<LinkDependencies>(true);
                foreach (var d in dependencies)
                    d.PreRelinkDependencies();
            }
            var behaviours = go.GetComponentsInChildren<LinkBehaviour>(true);
            foreach (var behaviourLink in behaviours) {
                PreRelinkModScript(behaviourLink);
            }
        }

        public static void RelinkModObject(GameObject go, bool isSceneLink, bool relinkDependencies) {
            RelinkModObjectInternal(go, isSceneLink, relinkDependencies);
            // The set of visited objects lasts only for one top-level call, so a later call may
            // relink the same objects again.
            alreadyRelinked.Clear();
        }

        static HashSet<GameObject> alreadyRelinked = new HashSet<GameObject>();

        internal static void RelinkModObjectInternal(GameObject go, bool isSceneLink, bool relinkDependencies) {
            if (go == null) return;
            if (alreadyRelinked.Contains(go)) return; //Prevent relinking the same object more than once
            alreadyRelinked.Add(go);
            if (relinkDependencies) {
                var dependencies = go.GetComponentsInChildren<LinkDependencies>(true);
                foreach (var d in dependencies) {
                    d.RelinkDependencies();
                    // Relinked dependency and cache components are hidden from the inspector
                    // afterwards.
                    d.hideFlags = HideFlags.HideInInspector;
                }
            }
            var behaviours = go.GetComponentsInChildren<LinkBehaviour>(true);
            foreach (var behaviourLink in behaviours) {
                RelinkModScript(behaviourLink, isSceneLink);
            }
            var caches = go.GetComponentsInChildren<LinkBehaviourCache>(true);
            foreach (var cache in caches)
                cache.hideFlags = HideFlags.HideInInspector;
        }

        public static void PreRelinkModScript(LinkBehaviour script) {
            if (script == null) return;
            // Catching per script keeps one broken script from stopping the rest of the pass.
            try {
                script.PreDeserialize();
            }
            catch (Exception ex) {
                Log.Warning(typeof(ModLinker), "Failed to pre-relink mod script (", script, "): ", ex);
            }
        }

        public static void RelinkModScript(LinkBehaviour script, bool isSceneLink) {
            if (script == null) return;
            try {
                script.Relink(isSceneLink);
            }
            catch (Exception ex) {
                Log.Warning(typeof(ModLinker), "Failed to relink mod script (", script, "): ", ex);
            }
        }

        public static void DestroyModComponent(MonoBehaviour component, bool isSceneLink) {
            // Scene objects are removed at the end of the frame with Destroy; otherwise
            // DestroyImmediate runs with asset destruction allowed, so components on assets can be
            // removed too.
            if (isSceneLink) {
                GameObject.Destroy(component);
            }
            else {
                GameObject.DestroyImmediate(component, true);
            }
        }

        internal static void InitializeHandlers() {
            // Clearing first lets a repeated call rebuild the set rather than add to it; a type
            // carrying several attributes gets one entry per attribute.
            handlers.Clear();
            var types = Assembly.GetExecutingAssembly().GetTypes();
            foreach (var type in types) {
                if (type.IsDefined(typeof(LinkTypeHandlerAttribute), false)) {
                    var attribArray = type.GetCustomAttributes(typeof(LinkTypeHandlerAttribute), false);
                    foreach (var attrib in attribArray) {
                        var attribHandler = attrib as LinkTypeHandlerAttribute;
                        if (attribHandler == null) {
                            continue;
                        }
                        handlers.Add(new ModLinkHandler() {
                            attribute = attribHandler,
                            linkerType = type
                        });
                    }
                }
            }

            initializePerformed = true;
        }

        /// <summary>
        /// Handlers are chosen in this order: arrays and generic lists get LinkArray; next comes a
        /// handler whose HandledType equals the type exactly; then the first handler that accepts
        /// it as an inherited type; last, LinkInstance for any class or non-primitive struct. A
        /// primitive with no handler yields null. With isClassInstance set, the array and handler
        /// checks are skipped, so a class or struct always becomes a LinkInstance.
        /// </summary>
        internal static LinkMember CreateLinkHandler(LinkBehaviour behaviour, Type linkedType, bool isClassInstance = false) {
            if (!initializePerformed) InitializeHandlers();
            LinkMember member = null;

            if (!isClassInstance) {
                if (linkedType.IsArray || LinkArray.IsGenericList(linkedType)) {
                    // Check array types explicitly for performance, store as much as we can as registered
                    // handlers must be checked one by one, and Arrays are super common.
                    member = ScriptableObject.CreateInstance<LinkArray>();
                }

                if (member == null) {
                    bool found = false;
                    // Determine if any handlers decide to handle this type
                    var linkHandlers = new List<ModLinkHandler>();
                    foreach (var handler in handlers) {
                        // An exact match wins at once even if inherited matches were already
                        // collected, e.g. a handler registered for the type itself beats one
                        // registered for its base type.
                        if (handler.attribute.HandledType == linkedType) {
                            member = ScriptableObject.CreateInstance(handler.linkerType) as LinkMember;
                            found = true;
                            break;
                        }
                        else if (handler.attribute.HandleInherited) {
                            if (handler.attribute.HandledType.IsAssignableFrom(linkedType)) {
                                linkHandlers.Add(handler);
                            }
                        }
                    }
                    if (!found) {
                        // Among several inherited matches, the one used is whichever the HashSet
                        // yields first, and that order is not defined.
                        if (linkHandlers.Count > 0) // Found handler which handled inherited type
                            member = ScriptableObject.CreateInstance(linkHandlers[0].linkerType) as LinkMember;
                    }
                }
            }

            // If no handler was found, we can assume that the only suitable type is a custom object/string/etc which
            // can be serialized directly.
            if (member == null) {
                // Must be a class or struct to be valid for LinkType instanced
                if (linkedType.IsClass || (linkedType.IsValueType && !linkedType.IsPrimitive)) {
                    member = ScriptableObject.CreateInstance<LinkInstance>();
                }
            }

            // Every created handler is tied to the calling behaviour here, so callers need not set
            // it.
            if (member != null) {
                member.Behaviour = behaviour;
            }

            return member;
        }
    }
}
