/*
 * Serializes an object's fields into named child links and later writes them back onto a runtime
 * instance. Serialize records the type, calls OnBeforeSerialize and stores one
 * LinkInstanceMemberV2 per non-null serializable field. Deserialize gets the target object, from
 * PreDeserialize or by requesting it through the stored TypeReference, then matches stored members
 * to fields by name or by FormerlySerializedAs, and finally calls OnAfterDeserialize. Reflect
 * decides which fields count, following Unity-style rules: public and protected fields always
 * count, and private or internal fields count only when marked [SerializeField].
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    using UnityEngine;
    using UnityEngine.Serialization;

    [Serializable]
    internal sealed class LinkInstanceV2 : LinkMemberV2
    {
        public override IEnumerable<LinkMemberV2> Members { get { foreach (var instanceMember in instanceMembers) { var link = instanceMember.memberLink; if (link != null) yield return link; } } }

        [SerializeField] private TypeReference reference = null;
        [SerializeField] private List<LinkInstanceMemberV2> instanceMembers = new List<LinkInstanceMemberV2>();

        /// <summary>
        /// Set by LinkBehaviourV2 before Deserialize, or by Deserialize itself. When set, it is
        /// filled in place instead of a new instance being requested.
        /// </summary>
        internal object runtimePreDeserializeInstance = null;

        public override void Serialize(Type type, object instance)
        {
            reference = new TypeReference(type);

            var serializeCallback = instance as ISerializationCallbackReceiver;
            if (serializeCallback != null)
            {
                try
                {
                    // Exceptions from the callback are logged, and serialization goes on.
                    serializeCallback.OnBeforeSerialize();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            foreach (var fieldInfo in Reflect(type))
            {
                object value = fieldInfo.GetValue(instance);

                if (value == null)
                    continue;

                // The handler is chosen from the value's runtime type, so a field declared as a
                // base type still serializes its actual subtype. Null fields get no entry.
                LinkMemberV2 memberLink = ModLinkerV2.CreateLinkHandler(behaviour, scriptable, value.GetType(), false);
                memberLink.Serialize(fieldInfo.FieldType, value);

                var instanceMember = new LinkInstanceMemberV2();
                instanceMember.memberName = fieldInfo.Name;
                instanceMember.memberLink = memberLink;

                instanceMembers.Add(instanceMember);
            }
        }

        public object PreDeserialize(GameObject targetObject, object runtimePreDeserializeInstance, ModIdentity identity = null)
        {
            // The parameter shadows the field of the same name, so the assignment below does not
            // update the field.
            if (runtimePreDeserializeInstance != null && targetObject != null)
                return runtimePreDeserializeInstance;

            // Falls back to the owning behaviour's or scriptable's identity, which throws when no
            // owner is set.
            var linkIdentity = identity == null ? Identity : identity;
            runtimePreDeserializeInstance = reference.RequestLinkInstance(linkIdentity, targetObject);

            return runtimePreDeserializeInstance;
        }

        public override object Deserialize(Type type)
        {
            object targetInstance = this.runtimePreDeserializeInstance;
            
            if(targetInstance == null)
            {
                // The created instance is cached, so a second call to Deserialize reuses it.
                // Without an owning behaviour, a null GameObject is passed.
                this.runtimePreDeserializeInstance = targetInstance = reference.RequestLinkInstance(Identity, behaviour != null ? behaviour.gameObject : null);

                if (targetInstance == null)
                    return null;
            }

            DeserializeInstance(targetInstance);

            var postDeserializeInstance = targetInstance as ISerializationCallbackReceiver;
            if(postDeserializeInstance != null)
            {
                try
                {
                    postDeserializeInstance.OnAfterDeserialize();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            return targetInstance;
        }

        public void DeserializeInstance(object instance)
        {
            if (instance == null)
                return;

            // Each field is compared with every stored member. A member is used when its name
            // equals the field name, or equals the first FormerlySerializedAs old name. Fields
            // with no match keep their current value, and stored members with no matching field
            // are ignored.
            foreach (var fieldInfo in Reflect(instance.GetType()))
            {
                foreach (var memberData in instanceMembers)
                {
                    if (memberData.memberName != fieldInfo.Name)
                    {
                        if (fieldInfo.IsDefined(typeof(FormerlySerializedAsAttribute), false))
                        {
                            var oldNameAttrib = fieldInfo.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false)[0] as FormerlySerializedAsAttribute;

                            if (oldNameAttrib != null && oldNameAttrib.oldName != memberData.memberName)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }

                    object value = memberData.memberLink.Deserialize(fieldInfo.FieldType);

                    // Values that the runtime null check flags are written as an explicit null.
                    if (LinkerUtilityV2.RuntimeNullCheck(value))
                    {
                        fieldInfo.SetValue(instance, null);
                    }
                    else
                        fieldInfo.SetValue(instance, value);
                }
            }
        }

        public override string ToString()
        {
            string refString = "null";
            if (reference != null)
                refString = reference.ToString();

            return string.Format("{0}({1})", GetType().Name, refString);
        }

        /// <summary>
        /// Walks from the given type up through its base types, stopping before object.
        /// </summary>
        private IEnumerable<FieldInfo> Reflect(Type type)
        {
            while (type != typeof(object))
            {
                foreach (var fieldInfo in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                {
                    if (fieldInfo.IsPrivate || fieldInfo.IsAssembly)
                    {
                        if (!CheckFieldIsSerializable(fieldInfo))
                            continue;
                    }

                    yield return fieldInfo;
                }

                type = type.BaseType;
            }
        }

        /// <summary>
        /// NonSerialized is checked first, so a field marked with both attributes is excluded.
        /// </summary>
        private bool CheckFieldIsSerializable(FieldInfo info)
        {
            object[] nonSerializedAttribs = info.GetCustomAttributes(typeof(NonSerializedAttribute), true);
            if (nonSerializedAttribs.Length > 0)
                return false;

            object[] serializedFieldAttribs = info.GetCustomAttributes(typeof(SerializeField), true);
            if (serializedFieldAttribs.Length > 0)
                return true;

            return false;
        }
    }
}
