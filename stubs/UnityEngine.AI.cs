// Plain stand-in for the Unity navigation module (UnityEngine.AI).
namespace UnityEngine.AI;

public class NavMeshObstacle : Behaviour { }
