// Plain stand-in for the game's classes that the plug-in calls. The states they answer are plain fields
// that the host sets; the map keeps the pins it is given and prints them, the player prints its messages.
using System.Collections.Generic;
using UnityEngine;

public class Minimap
{
    public enum PinType { Icon0, Icon1, Icon2, Icon3, Icon4 }

    public class PinData
    {
        public string m_name;
        public PinType m_type;
        public Vector3 m_pos;
    }

    public static Minimap instance;
    public static bool textInput;
    private List<PinData> m_pins = new List<PinData>();

    public static bool InTextInput() => textInput;

    public void AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID = 0)
    {
        m_pins.Add(new PinData { m_name = name, m_type = type, m_pos = pos });
        System.Console.WriteLine($"Map: {type} pin at {pos} \"{name}\"");
    }
}

public class MessageHud
{
    public enum MessageType { TopLeft }
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public bool dead;

    public bool IsDead() => dead;

    public void Message(MessageHud.MessageType type, string msg) => System.Console.WriteLine($"{type}: {msg}");
}

public class Chat
{
    public static Chat instance;
    public bool focus;

    public bool HasFocus() => focus;
}

// Each screen's state is its own: a generic class keeps its statics apart for each type argument.
public class Screen<T>
{
    public static bool visible;
    public static bool IsVisible() => visible;
}

public class Console : Screen<Console> { }
public class TextInput : Screen<TextInput> { }
public class Menu : Screen<Menu> { }
public class InventoryGui : Screen<InventoryGui> { }
public class StoreGui : Screen<StoreGui> { }

public static class Utils
{
    public static float DistanceXZ(Vector3 v0, Vector3 v1) =>
        System.MathF.Sqrt((v0.x - v1.x) * (v0.x - v1.x) + (v0.z - v1.z) * (v0.z - v1.z));
}
