// Stand-in for smaller UnityEngine types: attributes, asset bundles, scriptable objects, navigation.
using System;
using System.IO;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    public class ScriptableObject : Object { }

    public class AssetBundle : Object
    {
        /// <summary>The bundle in the file at path, or null when there is no such file.</summary>
        public static AssetBundle LoadFromFile(string path) => File.Exists(path) ? new AssetBundle { name = Path.GetFileName(path) } : null;
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour { }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }
}

namespace UnityEngine
{
    public class Camera : Behaviour { }

    public static class Resources
    {
        /// <summary>Every object of the type, inactive ones included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object =>
            System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OfType<T>(GameObject.all));
    }
}
