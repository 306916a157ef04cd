using System;

namespace UMod.Shared {
    /// <summary>
    /// Null-safe calls of events and host hooks; a hook nobody set gives the default result.
    /// </summary>
    static class ModEvent {
        public static void Invoke<T>(Action<T> action, T arg) {
            action?.Invoke(arg);
        }

        public static void Invoke<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2) {
            action?.Invoke(arg1, arg2);
        }

        public static TResult Invoke<TResult, T>(Func<T, TResult> func, T arg) {
            return func == null ? default(TResult) : func(arg);
        }

        public static TResult Invoke<TResult, T1, T2>(Func<T1, T2, TResult> func, T1 arg1, T2 arg2) {
            return func == null ? default(TResult) : func(arg1, arg2);
        }
    }
}
