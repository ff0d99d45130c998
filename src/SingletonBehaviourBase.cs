/*
 * Registers one MonoBehaviour per concrete runtime type in a static dictionary. The first instance
 * of a type to wake is kept and gets OnAwake, and any later instance of that type destroys its own
 * GameObject. SingletonBehaviour<T>.Instance reads the same dictionary, so it returns null before
 * the first Awake and after the registered instance is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SingletonBehaviourBase : MonoBehaviour
{
    private static Dictionary<Type, SingletonBehaviourBase> singletons = new Dictionary<Type, SingletonBehaviourBase>();

    /// <summary>
    /// Looks up by exact typeof(T), so an instance registered under a subclass type is not found
    /// under its base type. Null comes back when nothing is registered.
    /// </summary>
    public static T GetInstance<T>() where T : class
    {
        if (singletons.TryGetValue(typeof(T), out SingletonBehaviourBase singleton))
        {
            return singleton as T;
        }

        return null;
    }

    private void Awake()
    {
        if (singletons.TryGetValue(this.GetType(), out SingletonBehaviourBase singleton))
        {
            // Destroys the whole GameObject, not just this component, so other components on it go
            // too. OnAwake never runs for the duplicate.
            GameObject.Destroy(this.gameObject);
        }
        else
        {
            singletons[this.GetType()] = this;
            OnAwake();
        }
    }

    private void OnDestroy()
    {
        // Runs for every destroyed instance, duplicates included, before the registration check.
        OnGODestroy();
        // Removes the entry only when it is this instance, so a destroyed duplicate leaves the
        // registered instance in place.
        if (singletons.TryGetValue(this.GetType(), out SingletonBehaviourBase singleton) && ReferenceEquals(singleton, this))
            singletons.Remove(this.GetType());
    }

    public virtual void OnAwake() { }
    public virtual void OnGODestroy() { }
}

public class SingletonBehaviour<T> : SingletonBehaviourBase where T : SingletonBehaviourBase
{
    public static T Instance
    {
        get
        {
            return GetInstance<T>();
        }
    }
}
