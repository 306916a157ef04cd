/*
 * Keeps, on one GameObject, a table pairing a short link ID with a legacy link component and the
 * component it stands for. Build-time components are registered under fresh random IDs, and
 * UpdateRuntimeComponentLink later puts each recreated component into its link's entry. Stored IDs
 * then resolve to components, and components to IDs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Per-object table that maps short link IDs to legacy link components and the runtime
    /// components they stand for.
    /// </summary>
    [Serializable]
    [ModDontCompile]
    class LinkBehaviourCache : MonoBehaviour {
        [Serializable]
        class ComponentLink {
            public short linkID = -1;
            public LinkBehaviour link = null;
            public Component component = null;
        }

        HashSet<short> usedIDs = new HashSet<short>();

        [SerializeField]
        List<ComponentLink> links = new List<ComponentLink>();

        /// <summary>
        /// A component already in the table keeps its ID and only gains a link if it had none, so
        /// registering twice never adds a second entry.
        /// </summary>
        public short RegisterComponentLink(LinkBehaviour link, Component component) {
            foreach (var registered in links) {
                if (registered.component == component) {
                    if (registered.link == null && link != null)
                        registered.link = link;
                    return registered.linkID;
                }
            }
            var linkID = GenerateLinkID();
            links.Add(new ComponentLink { linkID = linkID, link = link, component = component });
            return linkID;
        }

        public void UpdateRuntimeComponentLink(LinkBehaviour link, Component component) {
            foreach (var registered in links) {
                // This == is Unity's, so a destroyed build-time component counts as null and the
                // runtime one takes its place; entries still holding a live component stay as they
                // are.
                if (registered.link == link && registered.component == null)
                    registered.component = component;
            }
        }

        public Component ResolveComponentReference(short linkID) {
            if (linkID == -1) return null;
            foreach (var registered in links)
                if (registered.linkID == linkID)
                    return registered.component;
            return null;
        }

        public short ResolveComponentLinkID(Component component) {
            foreach (var registered in links)
                if (registered.component == component)
                    return registered.linkID;
            // A component not yet in the table is registered with no link, so references to it
            // still get a stable ID.
            return RegisterComponentLink(null, component);
        }

        /// <summary>
        /// IDs are random 16-bit values other than 0 and -1 (no reference), unique among this
        /// object's links; the ID set is not serialized, so it is refilled from them.
        /// </summary>
        short GenerateLinkID() {
            var random = new System.Random();
            var id = new byte[2];
            short randomID = 0;
            foreach (var registered in links)
                usedIDs.Add(registered.linkID);
            while (randomID == 0 || randomID == -1 || usedIDs.Contains(randomID)) {
                random.NextBytes(id);
                // Two random bytes cover the whole short range; bytes FF FF give -1 and are drawn
                // again, as are 0 and IDs already taken.
                randomID = BitConverter.ToInt16(id, 0);
            }
            usedIDs.Add(randomID);
            return randomID;
        }

        public static LinkBehaviourCache GetCacheForObject(GameObject target) {
            var cache = target.GetComponent<LinkBehaviourCache>();
            if (cache == null)
                cache = target.AddComponent<LinkBehaviourCache>();
            return cache;
        }
    }
}
