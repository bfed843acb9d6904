/*
 * Singleton that drops money by instantiating amount copies of the money prefab as its own
 * children; an amount of zero or less drops none.
 */
using UnityEngine;

namespace Kd
{
    public class DropItemSpawner : SingletonMonoBehaviour<DropItemSpawner>
    {
        [SerializeField] Transform moneyPrefab;

        public void DropMoney(Vector3 position, int amount)
        {
            for (int i = 0; i < amount; i++)
            {
                Instantiate(moneyPrefab, position, Quaternion.identity, transform);
            }
        }
    }
}
