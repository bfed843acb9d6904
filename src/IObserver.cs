/*
 * Receiver of data sent through a subject, as KdSubject's listeners are.
 */
namespace Kd
{
    public interface IObserver<T>
    {
        void OnTrigger(T data);
    }
}
