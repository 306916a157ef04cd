namespace UMod.Shared.Linker
{
    using System;

    /// <summary>
    /// Marks a LinkMemberV2 class as the handler for a type; with handleInherited it also handles
    /// types derived from it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    internal sealed class LinkTypeHandlerV2Attribute : Attribute
    {
        public LinkTypeHandlerV2Attribute(Type handledType, bool handleInherited)
        {
            HandledType = handledType;
            HandleInherited = handleInherited;
        }

        public Type HandledType { get; }
        public bool HandleInherited { get; }
    }

    /// <summary>
    /// One entry of ModLinkerV2's handler table.
    /// </summary>
    internal sealed class ModLinkHandlerV2
    {
        public LinkTypeHandlerV2Attribute attribute;
        public Type linkerType;
    }
}
