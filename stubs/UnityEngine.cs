// Plain stand-in for the game's engine: only what the plug-in and the game's stand-in use.
// Input answers from the keys that are down in this frame, which the host fills.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, Keypad1 = 257, Keypad2, Keypad3, Keypad4, Keypad5 }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public class Transform
    {
        public Vector3 position;
    }

    public class MonoBehaviour
    {
        public Transform transform { get; } = new Transform();
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }
}
