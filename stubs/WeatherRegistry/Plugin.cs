// Stand-in for the WeatherRegistry plug-in: only its presence, under its GUID, is used.
using BepInEx;

namespace WeatherRegistry
{
    [BepInPlugin("mrov.WeatherRegistry", "WeatherRegistry", "1.0.0")]
    public class Plugin : BaseUnityPlugin { }
}
