namespace UMod.Shared.Linker
{
    /// <summary>
    /// How a script link was made: by the mod build for a game script, or at compile time.
    /// </summary>
    internal enum LinkTypeV2
    {
        GameScriptLink,
        CompileTimeLink,
    }
}
