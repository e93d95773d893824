using System;

namespace UnityWin
{
    /// <summary>
    /// Marks a static method that native code calls back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
    }
}
