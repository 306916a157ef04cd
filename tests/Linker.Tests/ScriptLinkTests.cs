/*
 * Tests V2 script linking from storing to restoring. HostTest.Link stores each script in a link
 * and destroys it, and Relink pre-relinks and then relinks the given objects, creating new script
 * instances from the stored data. The tests check which field kinds survive, which fields get
 * stored at all, the serialization callbacks, renamed fields and the link events. They also cover
 * a failing script, dependencies relinked with their owner, and lookup from a restored script back
 * to its link. The components declared at the top exist only to be stored and restored.
 */
using System;
using System.Collections.Generic;
using UMod.Shared;
using UMod.Shared.Linker;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Xunit;

namespace Linker.Tests
{
    /// <summary>
    /// One field of each kind checked after relinking: primitives, string, enum, small Unity value
    /// types, curve and gradient, array and list, a serializable class, a plain struct, and
    /// references to an outside object, its Transform and another linked script.
    /// </summary>
    public class AllKinds : MonoBehaviour
    {
        public bool flag;
        public byte b; public sbyte sb; public short s; public ushort us;
        public int i; public uint ui; public long l; public ulong ul; public char c;
        public float f; public double d;
        public string text;
        public Suit suit;
        public Vector2Int v2; public Vector3Int v3; public LayerMask mask;
        public AnimationCurve curve; public Gradient gradient;
        public int[] numbers; public List<Suit> suits;
        public Nested nested; public Point point;
        public GameObject target; public Transform targetTransform; public Other other;
    }

    public class StorageRules : MonoBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// kept is private but marked for serialization, dropped is private and unmarked, and
        /// skipped carries both attributes; only kept survives a relink.
        /// </summary>
        [SerializeField] int kept;
        int dropped;
        [SerializeField, NonSerialized] int skipped;
        /// <summary>
        /// Non-default initializers show whether a stored default or null value replaces them after
        /// relink.
        /// </summary>
        public int zero = 7;
        public bool off = true;
        public string none = "initial";
        public int source;
        public int beforeSerialize;
        public bool afterDeserialize;

        public void Set(int value) { kept = dropped = skipped = value; }
        public (int, int, int) Get() => (kept, dropped, skipped);
        /// <summary>
        /// With source 21 the restored object reads 42.
        /// </summary>
        public void OnBeforeSerialize() => beforeSerialize = source * 2;
        public void OnAfterDeserialize() => afterDeserialize = true;
    }

    public class Before : MonoBehaviour { public int oldName; }
    /// <summary>
    /// FormerlySerializedAs lets a value stored under oldName land in newName.
    /// </summary>
    public class After : MonoBehaviour { [FormerlySerializedAs("oldName")] public int newName; }

    public class ScriptLinkTests : HostTest
    {
        [Fact]
        public void EveryFieldKindComesBackAfterRelink()
        {
            var ship = ModObject("Ship");
            var escort = ModObject("Escort");
            var script = ship.AddComponent<AllKinds>();
            var other = escort.AddComponent<Other>();
            // Target is not a mod object and is never linked, so the restored script must point to
            // this same instance.
            var target = new GameObject("Target");
            other.value = 9;
            script.flag = true;
            script.b = 1; script.sb = -2; script.s = -3; script.us = 4;
            script.i = 5; script.ui = 6; script.l = -7; script.ul = 8; script.c = 'x';
            script.f = 2.5f; script.d = 3.25;
            script.text = "hello";
            script.suit = Suit.Hearts;
            script.v2 = new Vector2Int(1, 2); script.v3 = new Vector3Int(3, 4, 5); script.mask = new LayerMask { value = 6 };
            script.curve = new AnimationCurve(); script.gradient = new Gradient();
            script.numbers = new[] { 1, 0, 3 };
            script.suits = new List<Suit> { Suit.Spades, Suit.Diamonds };
            script.nested = new Nested { count = 2, label = "inner" };
            script.point = new Point { x = 4, y = 1.5 };
            script.target = target; script.targetTransform = target.transform; script.other = other;
            Link(script, other);

            Relink(ship, escort);

            var restored = ship.GetComponent<AllKinds>();
            var restoredOther = escort.GetComponent<Other>();
            // A fresh instance is created; the old one only supplies the expected values.
            Assert.NotSame(script, restored);
            Assert.Equal((true, (byte)1, (sbyte)-2, (short)-3, (ushort)4), (restored.flag, restored.b, restored.sb, restored.s, restored.us));
            Assert.Equal((5, 6u, -7L, 8ul, 'x'), (restored.i, restored.ui, restored.l, restored.ul, restored.c));
            Assert.Equal((2.5f, 3.25, "hello", Suit.Hearts), (restored.f, restored.d, restored.text, restored.suit));
            Assert.Equal((script.v2, script.v3, script.mask), (restored.v2, restored.v3, restored.mask));
            // Curve and gradient come back as the same instances, not copies.
            Assert.Same(script.curve, restored.curve);
            Assert.Same(script.gradient, restored.gradient);
            Assert.Equal(new[] { 1, 0, 3 }, restored.numbers);
            Assert.Equal(new List<Suit> { Suit.Spades, Suit.Diamonds }, restored.suits);
            Assert.Equal((2, "inner"), (restored.nested.count, restored.nested.label));
            Assert.Equal(script.point, restored.point);
            Assert.Same(target, restored.target);
            Assert.Same(target.transform, restored.targetTransform);
            // The reference to another linked script resolves to that script's restored instance,
            // not the destroyed one.
            Assert.Same(restoredOther, restored.other);
            Assert.NotSame(other, restoredOther);
            Assert.Equal(9, restoredOther.value);
        }

        [Fact]
        public void StoresOnlySerializableFieldsAndRunsCallbacks()
        {
            var go = ModObject("Rules");
            var script = go.AddComponent<StorageRules>();
            // Set(5) gives all three private fields 5, so the restored tuple (5, 0, 0) shows only
            // kept was stored.
            script.Set(5);
            script.zero = 0;
            script.off = false;
            script.none = null;
            script.source = 21;
            Link(script);

            Relink(go);

            var restored = go.GetComponent<StorageRules>();
            Assert.Equal((5, 0, 0), restored.Get());
            // 0 and false replace the initializers 7 and true, but a null string leaves the
            // restored field at "initial".
            Assert.Equal((0, false, "initial"), (restored.zero, restored.off, restored.none));
            Assert.Equal(42, restored.beforeSerialize);
            Assert.True(restored.afterDeserialize);
        }

        [Fact]
        public void RenamedFieldGetsTheOldFieldsValue()
        {
            var go = ModObject("Renamed");
            var script = go.AddComponent<Before>();
            script.oldName = 12;
            Link(script);
            // Every stored script now becomes an After, whatever type was stored; the HostTest
            // constructor installs the default hook again for the next test.
            TypeReference.onLinkRequest = (identity, reference) => reference.Target.AddComponent<After>();

            Relink(go);

            Assert.Equal(12, go.GetComponent<After>().newName);
        }

        [Fact]
        public void RelinkRaisesEventsOnceAndOnlyInPlayMode()
        {
            // Only InScene is moved into a scene; Loose stays in none.
            var inScene = ModObject("InScene");
            var loose = ModObject("Loose");
            SceneManager.MoveGameObjectToScene(inScene, SceneManager.CreateScene("Events"));
            inScene.AddComponent<Other>().value = 3;
            var links = Link(inScene.GetComponent<Other>(), loose.AddComponent<Other>());
            var created = new List<LinkBehaviourV2>();
            var instances = new List<MonoBehaviour>();
            Action<LinkBehaviourV2> onCreated = created.Add;
            Action<ModIdentity, MonoBehaviour> onInstance = (identity, script) => instances.Add(script);
            LinkBehaviourV2.OnLinkCreated += onCreated;
            LinkBehaviourV2.OnLinkInstance += onInstance;
            try
            {
                Application.isPlaying = false;
                // Outside play mode the relink is refused with a log entry, and nothing is
                // restored.
                ModLinkerV2.RelinkModObject(inScene, false, true);
                Assert.Null(inScene.GetComponent<Other>());
                Assert.Contains("Re-linking can only be done at runtime", Logged);

                Application.isPlaying = true;
                Relink(inScene, loose);
                var restored = inScene.GetComponent<Other>();
                restored.value = 100;
                // Relinking an already restored link creates no new instance: the value set to 100
                // stays and there is one Other.
                links[0].Relink(false);

                // Each link raises OnLinkCreated once, in the order relinked; neither the refused
                // attempt nor the repeated relink adds an entry.
                Assert.Equal(new[] { links[0], links[1] }, created);
                // Only the script on the object in a scene is reported through OnLinkInstance;
                // Loose's is not.
                Assert.Equal(new MonoBehaviour[] { restored }, instances);
                Assert.Equal(100, restored.value);
                Assert.Single(inScene.GetComponents<Other>());
            }
            finally
            {
                LinkBehaviourV2.OnLinkCreated -= onCreated;
                LinkBehaviourV2.OnLinkInstance -= onInstance;
            }
        }

        [Fact]
        public void FailingScriptIsLoggedAndTheOthersComeBack()
        {
            var go = ModObject("Mixed");
            var sound = go.AddComponent<Other>();
            sound.value = 4;
            Link(go.AddComponent<Before>(), sound);
            // Restoring Before throws, and every other type goes through the default creation.
            TypeReference.onLinkRequest = (identity, reference) =>
                reference.ReferenceType == typeof(Before) ? throw new InvalidOperationException("broken") : CreateInstance(identity, reference);

            Relink(go);

            Assert.Contains("Failed to relink mod script", Logged);
            // The failure is logged, and Other on the same object still comes back with its value.
            Assert.Equal(4, go.GetComponent<Other>().value);
        }

        [Fact]
        public void DependenciesAreRelinkedWithTheirObjectOnce()
        {
            var main = ModObject("Main");
            var dependency = ModObject("Dependency");
            dependency.AddComponent<Other>().value = 8;
            // Index 1 is the link of the dependency's script.
            var dependencyLink = Link(main.AddComponent<Other>(), dependency.GetComponent<Other>())[1];
            var dependencies = LinkDependenciesV2.GetDependenciesForObject(main);
            dependencies.AddDependency(dependency);
            // Registering the same dependency twice must not relink it twice.
            dependencies.AddDependency(dependency);
            int created = 0;
            Action<LinkBehaviourV2> onCreated = link => created += link == dependencyLink ? 1 : 0;
            LinkBehaviourV2.OnLinkCreated += onCreated;
            try
            {
                // The dependency is never passed to Relink: relinking Main brings it back, and the
                // second call does not relink it again.
                Relink(main);
                Relink(main);
            }
            finally
            {
                LinkBehaviourV2.OnLinkCreated -= onCreated;
            }

            Assert.Equal(1, created);
            // One Other with value 8 shows a single restore.
            Assert.Single(dependency.GetComponents<Other>());
            Assert.Equal(8, dependency.GetComponent<Other>().value);
        }

        [Fact]
        public void FindBehaviourForScriptFindsTheLinkOfThatScript()
        {
            var go = ModObject("Two");
            var links = Link(go.AddComponent<Before>(), go.AddComponent<Other>());
            Relink(go);

            // Both scripts share one object, so the lookup has to match by script, not by object.
            Assert.Same(links[1], LinkBehaviourV2.FindBehaviourForScript(go.GetComponent<Other>()));
            Assert.Same(links[0], LinkBehaviourV2.FindBehaviourForScript(go.GetComponent<Before>()));
        }
    }
}
