// Stand-in for the PoolManager object-pooling library: named pools of copies of a prefab.
// Spawn hands out an idle copy (making one when none is idle); at MaxInstances copies in use,
// LimitReached decides: Recycle takes back the one in use longest, Nothing gives null. Despawn
// deactivates a copy and returns it to its pool. Preload makes each pool's InitialPoolSize
// copies up front. Copies are scene objects: those a scene change destroyed are dropped.
using System.Collections.Generic;
using UnityEngine;

public class PoolManager : MonoBehaviour
{
	public enum LimitReachedAction
	{
		Nothing,
		Recycle,
	}

	/// <summary>Every pool, by name.</summary>
	public static readonly PoolTable Pool = new PoolTable();

	public class PoolTable
	{
		readonly Dictionary<string, ObjectPool> pools = new Dictionary<string, ObjectPool>();

		/// <summary>The pool of that name, or null when there is none.</summary>
		public ObjectPool this[string name]
		{
			get
			{
				ObjectPool pool;
				return name != null && pools.TryGetValue(name, out pool) ? pool : null;
			}
		}

		/// <summary>Adds a pool of copies of prefab; null when the name is taken or there is no prefab.</summary>
		public ObjectPool AddPool(string name, GameObject prefab)
		{
			if (string.IsNullOrEmpty(name) || prefab == null || pools.ContainsKey(name)) return null;
			ObjectPool pool = new ObjectPool(name, prefab);
			pools[name] = pool;
			return pool;
		}

		/// <summary>Fills every pool up to its InitialPoolSize idle copies.</summary>
		public void Preload()
		{
			foreach (ObjectPool pool in pools.Values) pool.Preload();
		}
	}

	public class ObjectPool
	{
		public int MaxInstances = 10;
		public int InitialPoolSize = 1;
		public bool AllowReparenting = true;
		public LimitReachedAction LimitReached = LimitReachedAction.Nothing;

		readonly string name;
		readonly GameObject prefab;
		readonly List<GameObject> idle = new List<GameObject>();
		/// <summary>Copies in use, the longest in use first.</summary>
		readonly List<GameObject> inUse = new List<GameObject>();

		public ObjectPool(string name, GameObject prefab)
		{
			this.name = name;
			this.prefab = prefab;
		}

		internal void Preload()
		{
			Drop();
			while (idle.Count + inUse.Count < InitialPoolSize) idle.Add(Make());
		}

		public GameObject Spawn(bool activate)
		{
			Drop();
			GameObject go;
			if (idle.Count > 0) {
				go = idle[idle.Count - 1];
				idle.RemoveAt(idle.Count - 1);
			} else if (inUse.Count < MaxInstances) {
				go = Make();
			} else if (LimitReached == LimitReachedAction.Recycle && inUse.Count > 0) {
				go = inUse[0];
				inUse.RemoveAt(0);
				go.SetActive(false);
			} else {
				return null;
			}
			inUse.Add(go);
			if (activate) go.SetActive(true);
			return go;
		}

		/// <summary>Returns the copy to the pool; a copy of another pool, or destroyed, is left alone.</summary>
		public object Despawn(GameObject go)
		{
			if (go == null || !inUse.Remove(go)) return null;
			go.SetActive(false);
			idle.Add(go);
			return go;
		}

		GameObject Make()
		{
			GameObject go = Object.Instantiate(prefab) as GameObject;
			go.name = name;
			go.SetActive(false);
			return go;
		}

		void Drop()
		{
			idle.RemoveAll(g => g == null);
			inUse.RemoveAll(g => g == null);
		}
	}
}
