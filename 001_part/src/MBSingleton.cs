using UnityEngine;

/// <summary>
/// Base of the MonoBehaviour singletons. Instance is the component that woke first, or a new one
/// on an object of its own.
/// </summary>
public class MBSingleton<T> : MonoBehaviour where T : MBSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        if (instance == null)
        {
            instance = (T)this;
        }
    }
}
