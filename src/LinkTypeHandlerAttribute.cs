using System;

namespace UMod.Shared.Linker {
    /// <summary>
    /// Marks a LinkMember class as the handler for a type; with handleInherited it also handles
    /// types derived from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    sealed class LinkTypeHandlerAttribute : Attribute {
        public LinkTypeHandlerAttribute(Type handledType, bool handleInherited) {
            HandledType = handledType;
            HandleInherited = handleInherited;
        }

        public Type HandledType { get; }

        public bool HandleInherited { get; }
    }

    /// <summary>
    /// One entry of ModLinker's handler table.
    /// </summary>
    sealed class ModLinkHandler {
        public LinkTypeHandlerAttribute attribute;
        public Type linkerType;
    }
}
