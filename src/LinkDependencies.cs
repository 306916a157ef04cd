/*
 * Lists other GameObjects to relink along with this one and runs ModLinker's pre-relink and relink
 * passes over them, each at most once per component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMod.Shared.Linker {
    [Serializable]
    [ModDontCompile]
    sealed class LinkDependencies : MonoBehaviour {
        [SerializeField]
        List<GameObject> dependencies = new List<GameObject>();

        bool preRelinked = false;
        bool relinked = false;

        public void PreRelinkDependencies() {
            if (preRelinked) return;
            foreach (var go in dependencies)
                ModLinker.PreRelinkModObject(go, false);
            // Set only after the loop, so a pass that throws partway leaves it unset and the next
            // call runs it again in full.
            preRelinked = true;
        }

        public void RelinkDependencies() {
            if (relinked) return;
            foreach (var go in dependencies)
                ModLinker.RelinkModObject(go, false, false);
            relinked = true;
        }

        public void AddDependency(GameObject go) {
            if (!dependencies.Contains(go))
                dependencies.Add(go);
        }
    }
}
