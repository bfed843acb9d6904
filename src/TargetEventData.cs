namespace Kd
{
    public class TargetEventData
    {
        public EnemyEventType eventType;
        public object data;
    }
}
