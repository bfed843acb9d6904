/*
 * Base whose Awake sets Inst to the most recently awakened instance of T.
 */
using UnityEngine;

namespace Kd
{
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        public static T Inst { get; private set; }

        protected virtual void Awake() => Inst = this as T;
    }
}
