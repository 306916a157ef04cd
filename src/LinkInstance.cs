/*
 * Saves an object as its type reference plus one child link per serializable field. It rebuilds
 * the object by asking the reference for an instance and writing each restored child value back
 * into the matching field by reflection. PreDeserialize can create and cache the instance early,
 * so a later Deserialize fills that same object instead of requesting a new one, which lets
 * objects refer to each other across two passes. Fields match stored members by name or through a
 * FormerlySerializedAs old name.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace UMod.Shared.Linker {
    [Serializable]
    sealed class LinkInstance : LinkMember {
        [SerializeField]
        TypeReference reference = null;

        [SerializeField]
        List<LinkInstanceMember> instanceMembers = new List<LinkInstanceMember>();

        object runtimePreDeserializeInstance = null;

        public override IEnumerable<LinkMember> Members {
            get {
                foreach (var member in instanceMembers)
                    yield return member.memberLink;
            }
        }

        public override void Serialize(Type type, object instance) {
            reference = new TypeReference(type);
            foreach (var memberInfo in Reflect(type)) {
                var memberValue = memberInfo.GetValue(instance);
                // Null fields get no child link, so on restore they keep whatever value the new
                // instance already has.
                if (memberValue == null) continue;
                // The handler is chosen from the value's runtime type, not the declared field
                // type, so a derived object held in a base-typed field keeps its real type.
                var link = ModLinker.CreateLinkHandler(behaviour, memberValue.GetType());
                link.Serialize(memberInfo.FieldType, memberValue);
                instanceMembers.Add(new LinkInstanceMember {
                    memberName = memberInfo.Name,
                    memberLink = link
                });
            }
        }

        public object PreDeserialize() {
            if (runtimePreDeserializeInstance != null) return runtimePreDeserializeInstance;
            runtimePreDeserializeInstance = reference.RequestLinkInstance(behaviour.Identity, behaviour.gameObject);
            return runtimePreDeserializeInstance;
        }

        public override object Deserialize(Type type) {
            var instanced = runtimePreDeserializeInstance;
            if (instanced == null) {
                runtimePreDeserializeInstance = instanced = reference.RequestLinkInstance(behaviour.Identity, behaviour.gameObject);
                if (instanced == null) return null;
            }
            // Each field is compared with every stored member; a field with no matching member is
            // left untouched.
            foreach (var memberInfo in Reflect(instanced.GetType())) {
                foreach (var im in instanceMembers) {
                    if (im.memberName != memberInfo.Name) {
                        // A differently named member still matches when the field's first
                        // FormerlySerializedAs names it, e.g. a field speed marked with old name
                        // velocity receives the member saved as velocity.
                        if (memberInfo.IsDefined(typeof(FormerlySerializedAsAttribute), false)) {
                            var attrib = memberInfo.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false)[0] as FormerlySerializedAsAttribute;
                            // Previously me made a mistake on some linkers and wrote invalid
                            // FormerlySerializedAs which cancelled them out. With scene linking this
                            // was an issue as we must preserve backwards compatibility for one release.
                            if (attrib != null && attrib.oldName != im.memberName)
                                continue;
                        }
                        else
                            continue;
                    }
                    var value = im.memberLink.Deserialize(memberInfo.FieldType);
                    // Destroyed Unity objects compare equal to null but are not null references,
                    // so a real null is written instead.
                    if (LinkerUtilityV2.RuntimeNullCheck(value)) {
                        memberInfo.SetValue(instanced, null);
                    }
                    else memberInfo.SetValue(instanced, value);
                }

            }
            return instanced;
        }

        public override string ToString() {
            string refString = "null";
            if (reference != null) refString = reference.ToString();
            return string.Format("{0}({1})", GetType().Name, refString);
        }

        IEnumerable<FieldInfo> Reflect(Type type) {
            while (type != typeof(object)) {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                    // Public and protected fields are always included; private and internal ones
                    // only with SerializeField and without NonSerialized.
                    if (field.IsPrivate || field.IsAssembly) {
                        if (!CheckFieldIsSerializable(field))
                            continue;
                    }
                    yield return field;
                }
                type = type.BaseType;
            }
        }

        bool CheckFieldIsSerializable(FieldInfo info) {
            if (info.GetCustomAttributes(typeof(NonSerializedAttribute), true).Length > 0)
                return false;
            if (info.GetCustomAttributes(typeof(SerializeField), true).Length > 0)
                return true;
            return false;
        }
    }
}
