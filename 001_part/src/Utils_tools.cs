using UnityEngine;

/// <summary>
/// Searches of an object's descendants by name.
/// </summary>
public static class Utils_tools
{
    /// <summary>
    /// The first descendant of that name, depth first, or null.
    /// </summary>
    public static Transform FindDeepChild(GameObject root, string name)
    {
        foreach (Transform child in root.transform)
        {
            if (child.name == name)
            {
                return child;
            }
            Transform found = FindDeepChild(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Like FindDeepChild, and it finds inactive children too.
    /// </summary>
    public static GameObject FindDisableChild(GameObject root, string name)
    {
        Transform found = FindDeepChild(root, name);
        return found == null ? null : found.gameObject;
    }
}
