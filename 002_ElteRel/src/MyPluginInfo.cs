/*
 * Constants naming the ElteRel plugin: its identifier, display name and version.
 */
namespace ElteRel
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "quaremex.elterel";
        public const string PLUGIN_NAME = "ElteRel";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
