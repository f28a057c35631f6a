// Stands in for PathologicalGames PoolManager (PoolManager.Pools, SpawnPool): object pooling of
// prefab instances, with OnSpawned/OnDespawned messages.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
    }

    /// <summary>
    /// The pools by name. Each SpawnPool registers itself on Awake and leaves on OnDestroy.
    /// </summary>
    public class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> mPools = new Dictionary<string, SpawnPool>();

        public SpawnPool this[string key]
        {
            get { return mPools[key]; }
            set { mPools[key] = value; }
        }

        internal void Remove(string key, SpawnPool pool)
        {
            SpawnPool current;
            if (mPools.TryGetValue(key, out current) && current == pool)
                mPools.Remove(key);
        }
    }

    /// <summary>
    /// A pool of instances of its prefabs. The host names it (poolName, or else the object's name);
    /// a prefab joins the pool when first spawned; spawned instances live under the pool's transform.
    /// </summary>
    public sealed class SpawnPool : MonoBehaviour
    {
        public string poolName = "";
        public List<Transform> prefabs = new List<Transform>();

        private readonly Dictionary<Transform, Transform> mPrefabOf = new Dictionary<Transform, Transform>();
        private readonly HashSet<Transform> mSpawned = new HashSet<Transform>();
        private readonly Dictionary<Transform, List<Transform>> mDespawned = new Dictionary<Transform, List<Transform>>();

        void Awake()
        {
            if (string.IsNullOrEmpty(poolName))
                poolName = gameObject.name;
            PoolManager.Pools[poolName] = this;
        }

        void OnDestroy()
        {
            PoolManager.Pools.Remove(poolName, this);
        }

        public Transform Spawn(Transform prefab)
        {
            return Spawn(prefab, prefab.position, prefab.rotation);
        }

        /// <summary>
        /// Reuses a despawned instance of the prefab, or instantiates a new one under the pool, then
        /// activates it and sends it OnSpawned.
        /// </summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            if (!prefabs.Contains(prefab))
                prefabs.Add(prefab);
            List<Transform> idle;
            if (!mDespawned.TryGetValue(prefab, out idle))
            {
                idle = new List<Transform>();
                mDespawned[prefab] = idle;
            }
            idle.RemoveAll(t => t == null);

            Transform inst;
            if (idle.Count > 0)
            {
                inst = idle[idle.Count - 1];
                idle.RemoveAt(idle.Count - 1);
                inst.SetParent(transform);
                inst.position = pos;
                inst.rotation = rot;
            }
            else
            {
                inst = (Transform)Instantiate(prefab, pos, rot);
                inst.SetParent(transform, true);
                mPrefabOf[inst] = prefab;
            }
            mSpawned.Add(inst);
            inst.gameObject.SetActive(true);
            inst.gameObject.BroadcastMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
            return inst;
        }

        public ParticleEmitter Spawn(ParticleEmitter prefab, Vector3 pos, Quaternion rot)
        {
            return Spawn(prefab.transform, pos, rot).GetComponent<ParticleEmitter>();
        }

        /// <summary>Sends OnDespawned, puts the instance back under the pool and deactivates it.</summary>
        public void Despawn(Transform instance)
        {
            if (!mSpawned.Remove(instance))
            {
                Debug.Log("SpawnPool " + poolName + ": " + instance.name + " is not spawned by this pool");
                return;
            }
            instance.gameObject.BroadcastMessage("OnDespawned", this, SendMessageOptions.DontRequireReceiver);
            instance.SetParent(transform);
            instance.gameObject.SetActive(false);
            mDespawned[mPrefabOf[instance]].Add(instance);
        }

        public void Despawn(Transform instance, float seconds)
        {
            StartCoroutine(DespawnAfter(instance, seconds));
        }

        private IEnumerator DespawnAfter(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (instance != null)
                Despawn(instance);
        }
    }
}
