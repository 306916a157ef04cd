using System;

namespace UMod.Shared {
    /// <summary>
    /// Marks a framework type that the mod build leaves out of mod compilation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModDontCompileAttribute : Attribute {
    }
}
