/*
 * Gives each subclass T one static instance slot. RegisterSingleton fills it or destroys a
 * duplicate's GameObject, UnregisterSingleton empties it only for the registered object, and
 * Instance reads it, returning null before registration or after unregistration.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	/// <summary>
	/// Static per closed generic type, so each T has its own slot.
	/// </summary>
	private static T instance;

    public void RegisterSingleton()
    {
        if (instance != null)
        {
            Debug.LogError("Trying to register another SingletonBehaviour " + typeof(T) + ", destroying the new instance gameobject. The existing instance is " + SingletonBehaviour<T>.instance.ToString(), instance);
            Object.Destroy(gameObject);
        }
        else
        {
		    instance = this as T;
        }
    }

    public void UnregisterSingleton()
    {
        if (instance != null)
        {
            // Clears the slot only when the caller is the registered instance; a duplicate
            // destroyed during registration leaves it in place.
            if (instance == this)
                instance = null;
        }
        else
        {
            Debug.LogError("UnregisterSingleton called for SingletonBehaviour type " + typeof(T) + ", instance unregistered already");
        }
    }

    public static T GetInstance()
    {
        return instance;
    }

    public static T Instance
    {
        get { return instance; }
    }
}
