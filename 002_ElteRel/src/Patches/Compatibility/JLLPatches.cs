namespace ElteRel.Patches.Compatibility
{
    /// <summary>
    /// Holds no patches; CompatibilityUtils still passes it to PatchAll when JLL is present and
    /// RalreTix is absent.
    /// </summary>
    public static class JLLPatches
    {

    }
}
