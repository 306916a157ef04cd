/*
 * Lists the GameObjects that a linked object depends on and relinks them through ModLinkerV2 in
 * two phases: PreRelinkDependencies, then RelinkDependencies. Each phase runs at most once per
 * component instance, because the guard flags are not serialized. GetDependenciesForObject gives
 * one shared list per GameObject.
 */
namespace UMod.Shared.Linker
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable, ModDontCompile]
    internal sealed class LinkDependenciesV2 : MonoBehaviour
    {
        [SerializeField] private List<GameObject> dependencies = new List<GameObject>();

        private bool preRelinked = false;
        private bool relinked = false;

        public void PreRelinkDependencies()
        {
            if (preRelinked)
                return;

            // Each dependency is pre-relinked with false passed as the second argument.
            foreach (var go in dependencies)
                ModLinkerV2.PreRelinkModObject(go, false);

            preRelinked = true;
        }

        public void RelinkDependencies()
        {
            if (relinked)
                return;

            // The flag is set only after the loop, so an exception thrown by a dependency leaves
            // the phase open to be run again.
            foreach (var go in dependencies)
                ModLinkerV2.RelinkModObject(go, false, false);

            relinked = true;
        }

        public void AddDependency(GameObject go)
        {
            // Duplicates are ignored, so each dependency is relinked once per phase.
            if (!dependencies.Contains(go))
                dependencies.Add(go);
        }

        public static LinkDependenciesV2 GetDependenciesForObject(GameObject target)
        {
            LinkDependenciesV2 dependencies = target.GetComponent<LinkDependenciesV2>();

            if (dependencies == null)
                dependencies = target.AddComponent<LinkDependenciesV2>();

            return dependencies;
        }
    }
}
