using System.Collections.Generic;

using UnityEngine;

using DORDANOR.Utilities.Coroutines;

namespace DORDANOR.Utilities.ObjectPooling
{
    /// <summary>
    /// Reuses instances of one or more prefabs. Activate hands out an inactive instance (or a new
    /// one) and Deactivate takes it back under the pool's parent; the IObjectPoolObject hooks run
    /// on both. Every instance is registered in ObjectPoolManager.GameObjectObjectPool.
    /// </summary>
    public class ObjectPool
    {
        [System.Serializable]
        public class Settings
        {
            /// <summary>Instances created when the pool is initialised.</summary>
            public int initialSize = 0;
        }

        private List<GameObject> prefabs;
        private Settings settings;
        private Transform parent;
        private int nextPrefab;

        private List<GameObject> inactiveInstances = new List<GameObject>();
        private List<GameObject> activeInstances = new List<GameObject>();

        public ObjectPool(GameObject prefab, Settings settings) : this(new List<GameObject> { prefab }, settings) { }

        /// <summary>
        /// The settings may be null; the pool then starts empty.
        /// </summary>
        public ObjectPool(List<GameObject> prefabs, Settings settings)
        {
            this.prefabs = prefabs;
            this.settings = settings ?? new Settings();
        }

        public bool Validate()
        {
            return prefabs != null && prefabs.Count > 0 && prefabs.TrueForAll(prefab => prefab != null);
        }

        public void Initialize(Transform parent)
        {
            this.parent = parent;

            for (int i = 0; i < settings.initialSize; i++)
                inactiveInstances.Add(CreateInstance());
        }

        /// <summary>
        /// Takes the prefabs in turn; the new instance starts inactive under the pool's parent.
        /// </summary>
        private GameObject CreateInstance()
        {
            GameObject instance = Object.Instantiate(prefabs[nextPrefab], parent);
            nextPrefab = (nextPrefab + 1) % prefabs.Count;

            instance.SetActive(false);
            ObjectPoolManager.Instance.GameObjectObjectPool[instance] = this;
            return instance;
        }

        /// <summary>
        /// Places the instance under the given parent (or the pool's) at the local position and
        /// rotation; with activate false it is handed out still inactive.
        /// </summary>
        public GameObject Activate(bool activate = true, Transform parent = null, Vector3 position = default, Vector3 rotation = default)
        {
            GameObject instance;

            inactiveInstances.RemoveAll(item => item == null);

            if (inactiveInstances.Count > 0)
            {
                instance = inactiveInstances[0];
                inactiveInstances.RemoveAt(0);
            }
            else
                instance = CreateInstance();

            activeInstances.Add(instance);

            instance.transform.SetParent(parent != null ? parent : this.parent, false);
            instance.transform.localPosition = position;
            instance.transform.localEulerAngles = rotation;

            if (activate)
                instance.SetActive(true);

            foreach (IObjectPoolObject poolObject in instance.GetComponents<IObjectPoolObject>())
                poolObject.OnActivateFromPool();

            return instance;
        }

        /// <summary>
        /// A positive delay defers it through the coroutine manager. An object that is not handed
        /// out by this pool is left alone.
        /// </summary>
        public void Deactivate(GameObject go, float delay = 0f)
        {
            if (delay > 0f)
            {
                CoroutineManager.Instance.StartDelayCoroutine(delay, () => Deactivate(go));
                return;
            }

            if (activeInstances.Remove(go) == false || go == null)
                return;

            foreach (IObjectPoolObject poolObject in go.GetComponents<IObjectPoolObject>())
                poolObject.OnDeactivateFromPool();

            go.SetActive(false);
            go.transform.SetParent(parent, false);
            inactiveInstances.Add(go);
        }

        public void DeactivateAll()
        {
            foreach (GameObject go in activeInstances.ToArray())
                Deactivate(go);
        }

        public void DestroyInactiveInstances()
        {
            DestroyInstances(inactiveInstances);
        }

        public void DestroyActiveInstances()
        {
            DestroyInstances(activeInstances);
        }

        private void DestroyInstances(List<GameObject> instances)
        {
            foreach (GameObject go in instances)
            {
                ObjectPoolManager.Instance.GameObjectObjectPool.Remove(go);
                Object.Destroy(go);
            }

            instances.Clear();
        }
    }
}
