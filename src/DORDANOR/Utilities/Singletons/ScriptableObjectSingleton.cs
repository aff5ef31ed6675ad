using UnityEngine;

namespace DORDANOR.Utilities.Singletons
{
    /// <summary>
    /// One asset of type T reached through Instance: the asset named after the type in a Resources
    /// folder, or a new instance when there is none, initialised once when first asked for. Once
    /// the program tears down, Instance answers null.
    /// </summary>
    public abstract class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null && Application.isPlaying)
                {
                    instance = Resources.Load(typeof(T).Name, typeof(T)) as T;

                    if (instance == null)
                        instance = CreateInstance<T>();

                    (instance as ScriptableObjectSingleton<T>).OnInitialize();
                }

                return instance;
            }
        }

        protected abstract void OnInitialize();
    }
}
