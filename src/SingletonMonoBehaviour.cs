using UnityEngine;

namespace Kd
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        // The one T of the stage, set when it wakes.
        public static T Inst { get; private set; }

        protected virtual void Awake()
        {
            Inst = this as T;
        }
    }
}
