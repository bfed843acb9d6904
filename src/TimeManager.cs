using UnityEngine;

namespace Kd
{
    public class TimeManager : SingletonMonoBehaviour<TimeManager>
    {
        public bool IsTimeScale0() => Time.timeScale == 0;
    }
}
