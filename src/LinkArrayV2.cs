/*
 * Serializes arrays and List<T> values into per-element link members and rebuilds them later.
 * Serialize flattens a list to an array, records its length and creates one child link per
 * non-null element, indexed by position. Deserialize creates an array of the recorded length,
 * fills each slot from its child link and converts the result back to List<T> when the target type
 * is a list. The static helpers convert between arrays and lists and find the element type.
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;

    using UnityEngine;

    [Serializable]
    internal sealed class LinkArrayV2 : LinkMemberV2
    {
        /// <summary>
        /// Null slots stand for null elements, so they are skipped here. Walks such as the owner
        /// update in LinkBehaviourV2 only see real element links.
        /// </summary>
        public override IEnumerable<LinkMemberV2> Members { get { foreach (var link in elementLinks) if (link != null) yield return link; } }

        /// <summary>
        /// -1 until Serialize runs. Deserialize uses this value as the length of the array it
        /// creates.
        /// </summary>
        [SerializeField] private int arrayLength = -1;
        [SerializeField, SerializeReference] private LinkMemberV2[] elementLinks = new LinkMemberV2[0];

        public override void Serialize(Type type, object instance)
        {
            var elementType = GetArrayElementOrGenericType(type);

            var array = instance as Array;
            if (IsGenericList(type))
            {
                array = GenericListToArray(instance, elementType);
            }

            // elementLinks is rebuilt to the same length, so indices line up with the source. For
            // example, [a, null, c] gives length 3 and links [link, null, link].
            arrayLength = array.Length;
            elementLinks = new LinkMemberV2[arrayLength];

            for (int i = 0; i < array.Length; i++)
            {
                var value = array.GetValue(i);

                if (value == null)
                    continue;

                // Each element link shares this member's owner, so it resolves the same mod
                // identity.
                elementLinks[i] = ModLinkerV2.CreateLinkHandler(behaviour, scriptable, elementType, false);
                elementLinks[i].Serialize(elementType, value);
            }
        }

        public override object Deserialize(Type type)
        {
            var elementType = GetArrayElementOrGenericType(type);

            // Slots that are skipped below keep the element type's default value. For example,
            // with List<int> and arrayLength 3, a null link at index 1 leaves 0 there.
            var array = Array.CreateInstance(elementType, arrayLength);

            for (int i = 0; i < arrayLength; i++)
            {
                if (elementLinks[i] == null)
                    continue;

                var value = elementLinks[i].Deserialize(elementType);

                // Values that the runtime null check rejects are not written, so their slots stay
                // at the default value.
                if (LinkerUtilityV2.RuntimeNullCheck(value))
                    continue;

                array.SetValue(value, i);
            }

            object output = array;
            // Only exact List<T> targets are converted back. Arrays are returned as they are.
            if(IsGenericList(type))
            {
                output = ArrayToGenericList(array, elementType);
            }

            return output;
        }
        
        public override string ToString()
        {
            return string.Format("{0}({1})", GetType().Name, arrayLength);
        }
        
        /// <summary>
        /// Copies the list entries in order into a new array of elementType. It returns null when
        /// the object is not an IList.
        /// </summary>
        public static Array GenericListToArray(object genericList, Type elementType)
        {
            IList list = genericList as IList;

            if (list == null)
                return null;

            var array = Array.CreateInstance(elementType, list.Count);

            int i = 0;
            foreach(object entry in list)
            {
                array.SetValue(entry, i);
                ++i;
            }

            return array;
        }

        /// <summary>
        /// Builds a List&lt;T&gt; for elementType through reflection and copies the array into it.
        /// On any exception it logs a warning and returns null.
        /// </summary>
        public static object ArrayToGenericList(Array array, Type elementType)
        {
            try
            {
                Type typelist = typeof(List<>);
                typelist = typelist.MakeGenericType(new[] { elementType });

                var list = (IList)Activator.CreateInstance(typelist);
                foreach (object entry in array)
                {
                    list.Add(entry);
                }

                return list;
            }
            catch(Exception ex)
            {
                Log.Warning(typeof(LinkArrayV2), "Exception converting system array to generic list {T}, Data loss may occur. (", ex, ")");
                return null;
            }
        }

        /// <summary>
        /// For List&lt;T&gt; this gives T. For any other type it gives Type.GetElementType, which
        /// is null for types that are not arrays.
        /// </summary>
        public static Type GetArrayElementOrGenericType(Type type)
        {
            Type elementType = null;

            if (IsGenericList(type))
            {
                elementType = type.GetGenericArguments()[0];
            }
            else
            {
                elementType = type.GetElementType();
            }

            return elementType;
        }

        /// <summary>
        /// True only for closed List&lt;T&gt;. Subclasses of List&lt;T&gt; and other IList types
        /// return false.
        /// </summary>
        public static bool IsGenericList(Type type)
        {
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
