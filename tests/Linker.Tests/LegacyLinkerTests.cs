/*
 * Exercises the legacy ModLinker path: each test builds scripts on mod objects, records them with
 * LinkLegacy, relinks them, then reads the components back with GetComponent and checks fields,
 * object references and persistent UnityEvent calls. One test asks CreateLinkHandler which handler
 * class it picks for a field type. Another makes TypeReference.onLinkRequest throw for one script
 * type and checks that the failure is logged while the rest of the object is still restored.
 */
using System;
using System.Collections.Generic;
using UMod.Shared.Linker;
using UMod.Shared.Linker.TypeHandler;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Linker.Tests
{
    /// <summary>
    /// Holds one field of each kind the legacy handlers cover: primitives, a string, an enum, a
    /// list, a nested value, a component reference and UnityEvents with zero or one argument. The
    /// events are created inline so persistent calls can be added before linking.
    /// </summary>
    public class LegacyScript : MonoBehaviour
    {
        public int number;
        public float ratio;
        public string text;
        public Suit suit;
        public List<int> values;
        public Nested nested;
        public Other other;
        public UnityEvent<int> onScore = new UnityEvent<int>();
        public UnityEvent<string> onText = new UnityEvent<string>();
        public UnityEvent onPing = new UnityEvent();
    }

    public class LegacyLinkerTests : HostTest
    {
        /// <summary>
        /// The two loops keep an order: every object gets PreRelinkModObject before any object gets
        /// RelinkModObject. In the first test the script's other field points at a component on the
        /// second object, and that object has already been prepared when the script is relinked.
        /// </summary>
        static void RelinkLegacy(params GameObject[] objects)
        {
            foreach (var go in objects)
                ModLinker.PreRelinkModObject(go, true);
            foreach (var go in objects)
                ModLinker.RelinkModObject(go, false, true);
        }

        [Fact]
        public void ModBehaviourLinkRestoresEveryField()
        {
            var go = ModObject("Legacy");
            var otherObject = ModObject("LegacyOther");
            var script = go.AddComponent<LegacyScript>();
            var other = otherObject.AddComponent<Other>();
            other.value = 11;
            script.number = 4;
            script.ratio = 0.5f;
            script.text = "old";
            script.suit = Suit.Spades;
            script.values = new List<int> { 1, 2 };
            script.nested = new Nested { count = 3, label = "n" };
            script.other = other;
            script.onScore.AddPersistentCall(other, "Take");
            script.onText.AddPersistentCall(other, "Take");
            LinkLegacy(script, other);

            RelinkLegacy(go, otherObject);

            var restored = go.GetComponent<LegacyScript>();
            var restoredOther = otherObject.GetComponent<Other>();
            Assert.Equal((4, 0.5f, "old", Suit.Spades), (restored.number, restored.ratio, restored.text, restored.suit));
            Assert.Equal(new List<int> { 1, 2 }, restored.values);
            Assert.Equal((3, "n"), (restored.nested.count, restored.nested.label));
            // Same rather than Equal: the reference must point at the very component now found on
            // the other object.
            Assert.Same(restoredOther, restored.other);
            Assert.Equal(11, restoredOther.value);
            // Both events target Take; onScore reaches it with an int and onText with a string,
            // and each result is matched against the formatted argument.
            restored.onScore.Invoke(9);
            Assert.Equal("int 9", restoredOther.received);
            restored.onText.Invoke("t");
            Assert.Equal("string t", restoredOther.received);
        }

        [Fact]
        public void HandlersAreChosenExactlyThenByInheritance()
        {
            // int, UnityEvent and the enum Suit get handlers made for those exact types. Transform
            // is matched through its base type to the UnityObject handler, and ScoreEvent, a
            // subclass of UnityEvent<int>, gets the int event handler.
            Assert.IsType<TypeHandler_PrimitiveInt>(ModLinker.CreateLinkHandler(null, typeof(int)));
            Assert.IsType<TypeHandler_UnityEvent>(ModLinker.CreateLinkHandler(null, typeof(UnityEvent)));
            Assert.IsType<TypeHandler_PrimitiveEnum>(ModLinker.CreateLinkHandler(null, typeof(Suit)));
            Assert.IsType<TypeHandler_UnityObject>(ModLinker.CreateLinkHandler(null, typeof(Transform)));
            Assert.IsType<TypeHandler_UnityEvent_Int_>(ModLinker.CreateLinkHandler(null, typeof(ScoreEvent)));
        }

        [Fact]
        public void FailingScriptIsLoggedAndDependenciesComeBack()
        {
            var go = ModObject("LegacyMixed");
            var dependency = ModObject("LegacyDependency");
            go.AddComponent<Other>().value = 1;
            dependency.AddComponent<Other>().value = 2;
            LinkLegacy(go.AddComponent<Before>(), go.GetComponent<Other>(), dependency.GetComponent<Other>());
            go.AddComponent<LinkDependencies>().AddDependency(dependency);
            // The link request throws only for the Before script, so every other reference is
            // still created and only one script fails.
            TypeReference.onLinkRequest = (identity, reference) =>
                reference.ReferenceType == typeof(Before) ? throw new InvalidOperationException("broken") : CreateInstance(identity, reference);

            // Only go is relinked. dependency is reached through the LinkDependencies component
            // added above, and its value 2 must still come back.
            ModLinker.RelinkModObject(go, false, true);

            Assert.Contains("Failed to relink mod script", Logged);
            Assert.Equal(1, go.GetComponent<Other>().value);
            Assert.Equal(2, dependency.GetComponent<Other>().value);
        }

        [Fact]
        public void EventPassesTheParametersDefaultWithoutAnArgument()
        {
            var go = ModObject("LegacyEvent");
            var script = go.AddComponent<LegacyScript>();
            var other = go.AddComponent<Other>();
            // The call stores 5, but the parameterless event is expected to make Take receive the
            // int default, so the assertion below reads "int 0".
            script.onPing.AddPersistentCall(other, "Take", 5);
            LinkLegacy(script, other);
            RelinkLegacy(go);

            go.GetComponent<LegacyScript>().onPing.Invoke();

            Assert.Equal("int 0", go.GetComponent<Other>().received);
        }
    }
}
