/*
 * Kinds of enemy events sent through KdSubject; only Dead.
 */
namespace Kd
{
    public enum EnemyEventType
    {
        Dead,
    }
}
