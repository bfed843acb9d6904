/*
 * Singleton that gives read access to the room and player set on it.
 */
using UnityEngine;

namespace Kd
{
    public class PlayingManager : SingletonMonoBehaviour<PlayingManager>
    {
        [SerializeField] Room room;
        [SerializeField] Player player;

        public Room Room => room;
        public Player Player => player;
    }
}
