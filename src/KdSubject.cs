/*
 * Global list of TargetEventData observers. Notify walks a copy of the list, so a listener can add
 * or remove listeners, itself included, during a notice. One added twice is notified twice.
 */
using System.Collections.Generic;

namespace Kd
{
    public static class KdSubject
    {
        static readonly List<IObserver<TargetEventData>> listeners = new();

        public static void AddListener(IObserver<TargetEventData> listener) => listeners.Add(listener);
        public static void RemoveListener(IObserver<TargetEventData> listener) => listeners.Remove(listener);

        public static void Notify(TargetEventData data)
        {
            foreach (var listener in listeners.ToArray())
            {
                listener.OnTrigger(data);
            }
        }
    }
}
