// Small working replacement for PoolManager (PathologicalGames): spawns clones of prefabs and reuses despawned ones.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    public class SpawnPool : MonoBehaviour
    {
        readonly List<(Transform prefab, Transform instance)> items = new();

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            var t = items.Find(i => i.prefab == prefab && !i.instance.gameObject.activeSelf).instance;
            if (t == null)
            {
                t = Instantiate(prefab, pos, rot, transform);
                items.Add((prefab, t));
            }
            else
            {
                t.position = pos;
                t.rotation = rot;
                t.gameObject.SetActive(true);
            }
            foreach (var c in t.gameObject.components.ToList())
            {
                c.Send("OnSpawned", this);
            }
            return t;
        }

        public void Despawn(Transform instance) => instance.gameObject.SetActive(false);
    }
}
