// Small working replacement for PoolManager (PathologicalGames): spawns prefabs, reusing despawned clones.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames;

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
        t.gameObject.components.ToList().ForEach(c => c.Send("OnSpawned", this));
        return t;
    }

    public void Despawn(Transform instance) => instance.gameObject.SetActive(false);
}
