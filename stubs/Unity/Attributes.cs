// Part of the stand-in of the Unity engine (stubs/Unity): the attributes of Unity's serializer and inspector.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>
    /// A GameObject holds at most one component of the class that carries it (or of its subclasses).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute { }
}
