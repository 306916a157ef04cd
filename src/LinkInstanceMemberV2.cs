namespace UMod.Shared.Linker
{
    using System;

    using UnityEngine;

    /// <summary>
    /// One stored field of an instance link: the field's name and the link holding its value.
    /// </summary>
    [Serializable]
    internal sealed class LinkInstanceMemberV2
    {
        public string memberName;
        [SerializeReference] public LinkMemberV2 memberLink;
    }
}
