using UnityEngine;

namespace DORDANOR.Utilities.Singletons
{
    /// <summary>
    /// One component of type T reached through Instance. A scene object registers itself in Awake;
    /// one asked for before it exists is found in the scene or created on a new GameObject. Once
    /// the program tears down, Instance answers null instead of creating another.
    /// </summary>
    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null && Application.isPlaying)
                {
                    instance = FindObjectOfType<T>();

                    if (instance == null)
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                return instance;
            }
        }

        protected virtual void Awake()
        {
            if (instance == null)
                instance = this as T;
        }

        protected virtual void OnDestroy()
        {
            if (instance == this)
                instance = null;
        }
    }
}
