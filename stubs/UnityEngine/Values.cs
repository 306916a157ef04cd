// Stand-in for the Unity engine: plain value types and the curve and gradient classes.
namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x, y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Vector3Int
    {
        public int x, y, z;

        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public static Vector3 zero => default;
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct LayerMask
    {
        public int value;
    }

    /// <summary>
    /// Empty in this stub; Unity's AnimationCurve holds keyframes and evaluates them.
    /// </summary>
    public class AnimationCurve
    {
    }

    public class Gradient
    {
    }
}
