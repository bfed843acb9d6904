/*
 * Publishes its two serialized spawn pools as statics in Awake. EnemyAttacks and Effects are null
 * until then, and later Pools replace them.
 */
using PathologicalGames;
using UnityEngine;

namespace Kd
{
    public class Pool : MonoBehaviour
    {
        [SerializeField] SpawnPool enemyAttacks;
        [SerializeField] SpawnPool effects;

        public static SpawnPool EnemyAttacks { get; private set; }
        public static SpawnPool Effects { get; private set; }

        void Awake()
        {
            EnemyAttacks = enemyAttacks;
            Effects = effects;
        }
    }
}
