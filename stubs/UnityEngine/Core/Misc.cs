// Stand-ins for small engine classes the code names: Gizmos (editor drawing, no-op), LODGroup, Ping.
namespace UnityEngine
{
    /// <summary>Scene-view drawing: nothing is drawn in the stand-in.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawWireCube(Vector3 center, Vector3 size) { }

        public static void DrawSphere(Vector3 center, float radius) { }
    }

    public class LODGroup : Component
    {
    }

    public sealed class Ping
    {
        public Ping(string address) { ip = address; }

        public string ip { get; private set; }
    }
}
