using System;
using UnityEngine;

namespace UMod.Shared {
    /// <summary>
    /// Writes the linker's messages through the engine's Debug log, joining the message parts.
    /// </summary>
    static class Log {
        public static void Warning(object context, params object[] message) {
            Debug.LogWarning(string.Concat(message), context as UnityEngine.Object);
        }

        public static void Error(object context, params object[] message) {
            Debug.LogError(string.Concat(message), context as UnityEngine.Object);
        }

        public static void Exception(Exception exception) {
            Debug.LogException(exception);
        }
    }
}
