/*
 * Asset pairing pool settings with a list of GameObjects; ObjectPoolManager builds one pool from
 * these two fields.
 */
using System.Collections.Generic;

using UnityEngine;

namespace DORDANOR.Utilities.ObjectPooling
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "NewObjectPool", menuName = "Object Pooling/Object Pool", order = 2)]
    public class ObjectPoolPreset : ScriptableObject
    {
        public ObjectPool.Settings settings;
        public List<GameObject> pool = new List<GameObject>();
    }
}
