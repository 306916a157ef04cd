/*
 * Tests how persistent UnityEvent calls survive Link and Relink. Sender carries events of several
 * argument types, and Receiver appends each call to received as text followed by ";".
 * LinkAndRelink returns the components found on both objects after relinking. The tests then
 * invoke the recreated events and compare the whole received string. They cover calls that take
 * the event's argument, calls with stored arguments, overload choice, missing methods, a destroyed
 * target and a subclassed event type.
 */
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Linker.Tests
{
    /// <summary>
    /// A subclass of UnityEvent&lt;int&gt;, used to check that handler choice follows the base
    /// type.
    /// </summary>
    public class ScoreEvent : UnityEvent<int> { }

    public class Sender : MonoBehaviour
    {
        public UnityEvent onPing = new UnityEvent();
        public UnityEvent<int> onScore = new UnityEvent<int>();
        public UnityEvent<float> onValue = new UnityEvent<float>();
        public UnityEvent<string> onText = new UnityEvent<string>();
        public ScoreEvent onSubclass = new ScoreEvent();
    }

    public class Receiver : MonoBehaviour
    {
        public string received;

        /// <summary>
        /// Appending instead of overwriting keeps every call, in order, in one string.
        /// </summary>
        void Record(string value) => received += value + ";";
        public void TakeInt(int value) => Record("int " + value);
        public void TakeFloat(float value) => Record("float " + value);
        public void TakeString(string value) => Record("string " + value);
        public void TakeBool(bool value) => Record("bool " + value);
        public void TakeObject(Object value) => Record("object " + value.name);
        public void Ping() => Record("ping");
        /// <summary>
        /// Overloads on Gradient, int and string, plus Pair with and without parameters, show which
        /// signature a relinked call binds to.
        /// </summary>
        public void Choose(Gradient value) => Record("gradient");
        public void Choose(int value) => Record("choose int " + value);
        public void Choose(string value) => Record("choose " + value);
        public void Pair(int a, int b) => Record("pair");
        public void Pair() => Record("pair none");
        public void Two(int a, int b) => Record("two");
    }

    public class UnityEventLinkTests : HostTest
    {
        /// <summary>
        /// Links a sender and a receiver on two objects, relinks both, and hands back the
        /// recreated scripts.
        /// </summary>
        (Sender, Receiver) LinkAndRelink(System.Action<Sender, Receiver> addCalls)
        {
            var senderObject = ModObject("Sender");
            var receiverObject = ModObject("Receiver");
            var sender = senderObject.AddComponent<Sender>();
            var receiver = receiverObject.AddComponent<Receiver>();
            addCalls(sender, receiver);
            Link(sender, receiver);
            Relink(senderObject, receiverObject);
            return (senderObject.GetComponent<Sender>(), receiverObject.GetComponent<Receiver>());
        }

        [Fact]
        public void PersistentCallsBecomeListenersOnTheRecreatedTarget()
        {
            var (sender, receiver) = LinkAndRelink((s, r) =>
            {
                s.onPing.AddPersistentCall(r, "Ping");
                s.onScore.AddPersistentCall(r, "TakeInt");
                s.onText.AddPersistentCall(r, "TakeString");
            });

            sender.onPing.Invoke();
            sender.onScore.Invoke(5);
            // A null string concatenates as empty, which gives "string ;" in the expected text.
            sender.onText.Invoke(null);

            Assert.Equal("ping;int 5;string ;", receiver.received);
        }

        [Fact]
        public void StoredArgumentsAreUsedWhateverTheEventRaises()
        {
            var (sender, receiver) = LinkAndRelink((s, r) =>
            {
                s.onPing.AddPersistentCall(r, "TakeInt", 3);
                s.onPing.AddPersistentCall(r, "TakeFloat", 1.5f);
                s.onPing.AddPersistentCall(r, "TakeString", "text");
                s.onPing.AddPersistentCall(r, "TakeBool", true);
                s.onPing.AddPersistentCall(r, "TakeObject", r.gameObject);
                s.onValue.AddPersistentCall(r, "Ping");
                s.onValue.AddPersistentCall(r, "TakeInt", 4);
            });

            sender.onPing.Invoke();
            // onValue raises 2.5, but Ping takes nothing and TakeInt gets its stored 4, so the
            // raised value never shows in received.
            sender.onValue.Invoke(2.5f);

            Assert.Equal("int 3;float 1.5;string text;bool True;object Receiver;ping;int 4;", receiver.received);
        }

        [Fact]
        public void MethodChoiceSkipsUnsupportedOverloadsAndMissingTargets()
        {
            var (sender, receiver) = LinkAndRelink((s, r) =>
            {
                // Expected results: Choose binds its string overload with "b" and Pair binds its
                // parameterless form. Two, which only takes two ints, and Missing add nothing.
                // onText then binds Choose(string) to the event's own argument "t".
                s.onPing.AddPersistentCall(r, "Choose", "b");
                s.onPing.AddPersistentCall(r, "Pair");
                s.onPing.AddPersistentCall(r, "Two");
                s.onPing.AddPersistentCall(r, "Missing");
                s.onText.AddPersistentCall(r, "Choose");
            });

            sender.onPing.Invoke();
            sender.onText.Invoke("t");
            Assert.Equal("choose b;pair none;choose t;", receiver.received);
            Assert.Contains("Failed to invoke runtime event handler", Logged);

            // Once the receiver component is destroyed, invoking again must leave received
            // unchanged. The C# object can still be read after Destroy.
            Object.Destroy(receiver);
            sender.onPing.Invoke();
            Assert.Equal("choose b;pair none;choose t;", receiver.received);
        }

        [Fact]
        public void SubclassOfIntEventIsLinkedByTheIntHandler()
        {
            var (sender, receiver) = LinkAndRelink((s, r) => s.onSubclass.AddPersistentCall(r, "TakeInt"));

            sender.onSubclass.Invoke(8);

            Assert.Equal("int 8;", receiver.received);
        }
    }
}
