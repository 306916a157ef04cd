using System;

namespace UMod.Shared.Linker {
    /// <summary>
    /// One stored field of an instance link: the field's name and the link holding its value.
    /// </summary>
    [Serializable]
    sealed class LinkInstanceMember {
        public string memberName;
        public LinkMember memberLink;
    }
}
