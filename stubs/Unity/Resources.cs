// Part of the stand-in of the Unity engine (stubs/Unity): Resources. Views are the project's own UXML files
// under <AppContext.BaseDirectory>/Resources; prefabs and art are not written, so any other asset is a blank
// named object, made once and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object
        {
            Type type = typeof(T);
            if (typeof(Component).IsAssignableFrom(type))
                return (T)(object)Load<GameObject>(path).GetComponent(type);
            if (loaded.TryGetValue((path, type), out Object found) && found) return (T)found;
            // A path with no asset behind it still yields a blank object here whenever the type
            // can be built, where Unity's Resources.Load returns null.
            Object made = Make(path, type);
            if (made != null) loaded[(path, type)] = made;
            return (T)made;
        }

        static Object Make(string path, Type type)
        {
            if (type == typeof(VisualTreeAsset)) return VisualTreeAsset.Load(Path.Combine(Root, path + ".uxml"));
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Object made;
            if (type == typeof(GameObject)) return new GameObject(name, true);
            else if (type == typeof(Texture2D)) made = new Texture2D(1, 1);
            else if (type == typeof(RenderTexture)) made = new RenderTexture(256, 256, 24);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) made = ScriptableObject.CreateInstance(type);
            else if (!type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                made = (Object)Activator.CreateInstance(type, true);
            else return null;
            made.name = name;
            return made;
        }

        internal static void Reset() { loaded.Clear(); }
    }
}
