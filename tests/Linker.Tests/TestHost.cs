using System;
using System.IO;
using UMod.Shared;
using UMod.Shared.AssetSharing;
using UMod.Shared.Linker;
using UnityEngine;
using Xunit;

// The linkers keep static state: handler tables, the visited set and the host hooks.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Linker.Tests
{
    /// <summary>
    /// Does the host's part (the TypeReference hooks, as the example sets them) and the mod build
    /// step, and captures what the linker logs.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        static readonly ModIdentity Mod = new ModIdentity("TestMod");
        readonly StringWriter log = new StringWriter();
        readonly TextWriter console = Console.Out;

        protected HostTest()
        {
            TypeReference.onLinkAssembly = type => type.Assembly;
            TypeReference.onLinkRequest = CreateInstance;
            Console.SetOut(log);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Application.isPlaying = true;
            UModDev.IsDevMode = false;
            UModDevOptions.Active.suppressModScriptLinking = false;
            UModDevOptions.Active.suppressGameAssetLinking = false;
            GameAssetReference.onAssetRequest = null;
            GameAssetReference.onAssetRelease = null;
        }

        protected string Logged => log.ToString();

        internal static object CreateInstance(ModIdentity identity, TypeReference reference)
        {
            Type type = reference.ReferenceType;
            if (typeof(Component).IsAssignableFrom(type))
                return reference.Target.AddComponent(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return ScriptableObject.CreateInstance(type);
            return Activator.CreateInstance(type);
        }

        protected static GameObject ModObject(string name)
        {
            var go = new GameObject(name);
            go.AddComponent<ModObjectIdentity>().ModIdentity = Mod;
            return go;
        }

        /// <summary>
        /// The V2 build step: every script is stored in a link and registered, then destroyed.
        /// </summary>
        internal static LinkBehaviourV2[] Link(params MonoBehaviour[] scripts)
        {
            var links = Array.ConvertAll(scripts, script =>
            {
                var link = LinkBehaviourV2.CreateLink(script, false);
                link.Serialize(script);
                LinkBehaviourCacheV2.GetCacheForObject(script.gameObject).RegisterComponentLink(link, script);
                return link;
            });
            foreach (var script in scripts)
                ModLinkerV2.DestroyModComponent(script, false);
            return links;
        }

        /// <summary>
        /// The legacy build step, with ModBehaviourLink components.
        /// </summary>
        internal static void LinkLegacy(params MonoBehaviour[] scripts)
        {
            foreach (var script in scripts)
            {
                var link = script.gameObject.AddComponent<ModBehaviourLink>();
                link.Serialize(script);
                LinkBehaviourCache.GetCacheForObject(script.gameObject).RegisterComponentLink(link, script);
            }
            foreach (var script in scripts)
                ModLinker.DestroyModComponent(script, false);
        }

        /// <summary>
        /// Every object is pre-relinked before any is relinked, as the scene anchor does.
        /// </summary>
        protected static void Relink(params GameObject[] objects)
        {
            foreach (var go in objects)
                ModLinkerV2.PreRelinkModObject(go, true);
            foreach (var go in objects)
                ModLinkerV2.RelinkModObject(go, false, true);
        }
    }

    public enum Suit { Clubs, Diamonds, Hearts, Spades }

    [Serializable]
    public class Nested
    {
        public int count;
        public string label;
    }

    public struct Point
    {
        public int x;
        public double y;
    }

    public class Other : MonoBehaviour
    {
        public int value;
        public int calls;
        public string received;

        public void Ping() => calls++;

        public void Take(int number) => received = "int " + number;

        public void Take(string text) => received = "string " + text;
    }
}
