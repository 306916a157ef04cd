/*
 * Keeps a per-GameObject table that maps components to short link IDs, so serialized links can
 * refer to components by ID and find them again at runtime. Registering a component returns its
 * existing ID, or adds an entry under a new random ID. At runtime, UpdateRuntimeComponentLink
 * fills in the component for entries that were registered through a link.
 * ResolveComponentReference turns an ID back into a component. GetCacheForObject gives the single
 * cache on an object and adds one when it is missing.
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable, ModDontCompile]
    internal class LinkBehaviourCacheV2 : MonoBehaviour
    {
        [Serializable]
        private class ComponentLink
        {
            /// <summary>
            /// -1 means no reference. ResolveComponentReference returns null for it without
            /// searching.
            /// </summary>
            public short linkID = -1;
            public LinkBehaviourV2 link = null;
            public Component component = null;
        }
        
        /// <summary>
        /// Not serialized, so GenerateLinkID refills it from the IDs stored in links.
        /// </summary>
        HashSet<short> usedIDs = new HashSet<short>();
        [SerializeField]
        List<ComponentLink> links = new List<ComponentLink>();

        /// <summary>
        /// Matching is by component, so a component registered twice keeps its first ID. A null
        /// link on the stored entry is filled in by a later call that passes a non-null link.
        /// </summary>
        public short RegisterComponentLink(LinkBehaviourV2 link, Component component)
        {
            foreach (ComponentLink registered in links)
            {
                if (registered.component == component)
                {
                    if (registered.link == null && link != null)
                        registered.link = link;

                    return registered.linkID;
                }
            }

            short linkID = GenerateLinkID();
            links.Add(new ComponentLink() { linkID = linkID, link = link, component = component });
            return linkID;
        }

        /// <summary>
        /// Every entry registered for this link gets the component, but only where the stored
        /// component is still null. Existing assignments are never overwritten.
        /// </summary>
        public void UpdateRuntimeComponentLink(LinkBehaviourV2 link, Component component)
        {
            foreach(ComponentLink registered in links)
            {
                if(registered.link == link)
                {
                    if (registered.component == null)
                        registered.component = component;
                }
            }
        }

        /// <summary>
        /// The first entry with a matching ID wins. An unknown ID gives null.
        /// </summary>
        public Component ResolveComponentReference(short linkID)
        {
            if (linkID == -1)
                return null;

            foreach (ComponentLink registered in links)
                if (registered.linkID == linkID)
                    return registered.component;

            return null;
        }

        /// <summary>
        /// Looks the component up and registers it without a link when it is unknown, so it always
        /// returns a usable ID.
        /// </summary>
        public short ResolveComponentLinkID(Component component)
        {
            foreach(ComponentLink registered in links)
            {
                if(registered.component == component)
                {
                    return registered.linkID;
                }
            }

            return RegisterComponentLink(null, component);
        }

        /// <summary>
        /// IDs are random 16-bit values other than 0 and -1, unique among this object's links.
        /// </summary>
        private short GenerateLinkID()
        {
            // A new Random is created on each call. The loop draws two random bytes at a time
            // until a value passes the checks below.
            var random = new System.Random();
            short randomID = 0;

            foreach (ComponentLink registered in links)
                usedIDs.Add(registered.linkID);

            byte[] id = new byte[2];
            // Zero and -1 (no reference) are rerolled, and so are IDs already in use.
            while(randomID == 0 || randomID == -1 || usedIDs.Contains(randomID))
            {
                random.NextBytes(id);
                randomID = BitConverter.ToInt16(id, 0);
            }

            usedIDs.Add(randomID);
            return randomID;
        }

        /// <summary>
        /// Reuses the object's existing cache component, so all links on one GameObject share one
        /// ID table.
        /// </summary>
        public static LinkBehaviourCacheV2 GetCacheForObject(GameObject target)
        {
            LinkBehaviourCacheV2 cache =  target.GetComponent<LinkBehaviourCacheV2>();

            if (cache == null)
                cache = target.AddComponent<LinkBehaviourCacheV2>();

            return cache;
        }
    }
}
