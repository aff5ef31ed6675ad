/*
 * Keeps the set of registered object pools on a ScriptableObject singleton, along with a cache
 * that maps presets to their pools. On initialize it creates a persistent "ObjectPools" container
 * that becomes the default parent for pools registered without one. Preset lookups, given an asset
 * or a Resources name, build, validate and register a pool the first time and return the cached
 * pool after that. DeactivateGameObject finds an object's pool in GameObjectObjectPool and hands
 * the object back to it, at once or after a delay run by CoroutineManager.
 */
using System.Collections.Generic;

using UnityEngine;

using DORDANOR.Utilities.Singletons;
using DORDANOR.Utilities.Coroutines;

namespace DORDANOR.Utilities.ObjectPooling
{
    [CreateAssetMenu(fileName = "ObjectPoolManager", menuName = "Object Pooling/Object Pool Manager", order = 1)]
    public class ObjectPoolManager : ScriptableObjectSingleton<ObjectPoolManager>
    {
        [SerializeField, Space(20)]                     private List<ObjectPoolPreset> globalObjectPools = new List<ObjectPoolPreset>();

        /// <summary>
        /// NonSerialized keeps this runtime state out of the asset, so it starts empty each session
        /// rather than being saved with the asset.
        /// </summary>
        [System.NonSerialized]                          private List<ObjectPool> objectPools = new List<ObjectPool>();
        [System.NonSerialized]          private Transform objectPoolContainer;
        [System.NonSerialized]                          private Dictionary<GameObject, ObjectPool> gameObjectObjectPool = new Dictionary<GameObject, ObjectPool>();
        [System.NonSerialized]                          private Dictionary<ObjectPoolPreset, ObjectPool> objectPoolPresetObjectPool = new Dictionary<ObjectPoolPreset, ObjectPool>();

        public List<ObjectPool>                                             ObjectPools { get { return objectPools; } }
        public Dictionary<GameObject, ObjectPool>                           GameObjectObjectPool { get { return gameObjectObjectPool; } }
        public Dictionary<ObjectPoolPreset, ObjectPool>                     ObjectPoolPresetObjectPool { get { return objectPoolPresetObjectPool; } }

        /// <summary>
        /// DontDestroyOnLoad keeps the container, and every pool parented under it, alive across
        /// scene loads.
        /// </summary>
        protected override void OnInitialize()
        {
            GameObject container;

            container = new GameObject("ObjectPools");
            DontDestroyOnLoad(container);
            objectPoolContainer = container.transform;
        }

        /// <summary>
        /// The checks run in this order: null, duplicate, then Validate. On any failure the method
        /// returns false before Initialize, so the pool is left untouched.
        /// </summary>
        public bool RegisterObjectPool(ObjectPool objectPool, Transform parent = null)
        {
            if (objectPool == null)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool can't be registered because it is null.");
                return false;
            }

            if (ObjectPools.Contains(objectPool))
            {
                Debug.LogWarning("Object Pool Manager : Object Pool can't be registered because it is already registered.");
                return false;
            }

            if (objectPool.Validate() == false)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool can't be registered because it is not valid.");
                return false;
            }

            // An explicit parent always wins. Without a container as well, the pool is initialized
            // with a null parent.
            if (parent == null && objectPoolContainer != null)
                parent = objectPoolContainer;

            // Initialize runs before the pool joins the list, so listed pools have already been
            // initialized.
            objectPool.Initialize(parent);
            ObjectPools.Add(objectPool);
            return true;
        }

        public void UnregisterObjectPool(ObjectPool objectPool, bool destroyActiveInstances = false)
        {
            if (objectPool == null)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool can't be unregistered because it is null.");
                return;
            }

            if (ObjectPools.Contains(objectPool) == false)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool can't be unregistered because it has not been registered.");
                return;
            }

            // The preset cache entry is cleared here too, so a later GetObjectPoolFromPreset
            // builds and registers a fresh pool instead of returning this one.
            foreach (KeyValuePair<ObjectPoolPreset, ObjectPool> entry in ObjectPoolPresetObjectPool)
            {
                if (entry.Value == objectPool)
                {
                    // The break directly after Remove is required, because changing the dictionary
                    // inside foreach would throw on the next iteration. It also means only one
                    // preset entry is cleared per pool.
                    ObjectPoolPresetObjectPool.Remove(entry.Key);
                    break;
                }
            }

            // Pooled inactive instances are always destroyed. Active ones are destroyed only on
            // request and otherwise stay in the scene, detached from any registered pool.
            objectPool.DestroyInactiveInstances();

            if (destroyActiveInstances == true)
                objectPool.DestroyActiveInstances();

            ObjectPools.Remove(objectPool);
        }

        public ObjectPool GetObjectPoolFromPreset(ObjectPoolPreset objectPoolPreset)
        {
            ObjectPool objectPool;

            if (objectPoolPreset == null)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool Preset is null.");
                return null;
            }

            // One pool per preset asset: repeat calls return the same pool rather than building
            // another.
            if (ObjectPoolPresetObjectPool.ContainsKey(objectPoolPreset))
                return ObjectPoolPresetObjectPool[objectPoolPreset];

            objectPool = new ObjectPool(objectPoolPreset.pool, objectPoolPreset.settings);

            // A pool that fails registration is not cached, so the next call for this preset tries
            // to build it again.
            if (RegisterObjectPool(objectPool) == false)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool Preset " + objectPoolPreset.name + " is not valid.");
                return null;
            }

            ObjectPoolPresetObjectPool.Add(objectPoolPreset, objectPool);
            return objectPool;
        }

        public ObjectPool GetObjectPoolFromPreset(string objectPoolPresetName)
        {
            ObjectPoolPreset objectPoolPreset;
            ObjectPool objectPool;

            if (string.IsNullOrEmpty(objectPoolPresetName))
            {
                Debug.LogWarning("Object Pool Manager : Object Pool Preset name is null or empty.");
                return null;
            }

            // The name is a path relative to any Resources folder, and the load fails if the asset
            // there is not an ObjectPoolPreset.
            objectPoolPreset = Resources.Load(objectPoolPresetName, typeof(ObjectPoolPreset)) as ObjectPoolPreset;

            if (objectPoolPreset == null)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool Preset " + objectPoolPresetName + " not found. Be sure that an asset with that name resides in a Resources folder.");
                return null;
            }

            // The cache is keyed by the asset itself, so this overload and the one taking a preset
            // share entries for the same asset.
            if (ObjectPoolPresetObjectPool.ContainsKey(objectPoolPreset))
                return ObjectPoolPresetObjectPool[objectPoolPreset];

            objectPool = new ObjectPool(objectPoolPreset.pool, objectPoolPreset.settings);

            if (RegisterObjectPool(objectPool) == false)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool Preset " + objectPoolPresetName + " is not valid.");
                return null;
            }

            ObjectPoolPresetObjectPool.Add(objectPoolPreset, objectPool);
            return objectPool;
        }

        /// <summary>
        /// Returns null both for a null object and for one no pool is tracking.
        /// </summary>
        public ObjectPool GetObjectPoolFromGameObject(GameObject go)
        {
            if (go == null)
            {
                Debug.LogWarning("Object Pool Manager : Object Pool cant be found because GameObject is null.");
                return null;
            }

            if (GameObjectObjectPool.ContainsKey(go))
                return GameObjectObjectPool[go];

            return null;
        }

        public void DeactivateGameObject(GameObject go, float delay = 0f)
        {
            ObjectPool objectPool;

            // Objects that no pool tracks are ignored without a warning.
            if (go == null || GameObjectObjectPool.ContainsKey(go) == false)
                return;

            objectPool = GameObjectObjectPool[go];

            if (objectPool == null)
                return;

            // A positive delay defers the hand-back through CoroutineManager; zero or negative
            // returns the object at once.
            if (delay > 0.0f)
                CoroutineManager.Instance.StartDelayCoroutine(delay, () => { objectPool.Deactivate(go); });
            else
                objectPool.Deactivate(go);
        }
    }
}
