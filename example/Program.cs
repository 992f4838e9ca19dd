// The start: does the loader's and the game's part and no more, then plays one frame a line from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using QuickPins;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Set by Start; Call invokes methods on it, so Start has to run before any Frame.
    /// </summary>
    public static QuickPinsPlugin Plugin;

    public static void Main()
    {
        Start();
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            Frame(line);
        }
    }

    public static void Start()
    {
        Plugin = new QuickPinsPlugin();
        // Awake runs before the map, chat and player below are set.
        Call("Awake");
        Minimap.instance = new Minimap();
        Chat.instance = new Chat();
        Player.m_localPlayer = new Player();
    }

    // The engine calls Awake and Update by name.
    public static void Call(string method) =>
        typeof(QuickPinsPlugin).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Plugin, null);

    public static void Frame(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The first three words are x, y and z, read with the invariant culture so the dot is the
        // decimal mark in any locale; a line with fewer than three numbers throws. For "3 4 5
        // Keypad2" the player stands at (3, 4, 5) with Keypad2 down.
        float[] xyz = words.Take(3).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        Player.m_localPlayer.transform.position = new Vector3(xyz[0], xyz[1], xyz[2]);
        // Keys are cleared for each line, so a key counts as pressed only in the frame whose line
        // names it.
        Input.KeysDown.Clear();
        foreach (string word in words.Skip(3))
        {
            // Words that are not key names, such as "dead", are skipped here and read as states
            // below.
            if (Enum.TryParse(word, out KeyCode key))
            {
                Input.KeysDown.Add(key);
            }
        }
        Player.m_localPlayer.dead = words.Contains("dead");
        Chat.instance.focus = words.Contains("chat");
        Console.visible = words.Contains("console");
        TextInput.visible = words.Contains("textinput");
        Minimap.textInput = words.Contains("mapinput");
        Menu.visible = words.Contains("menu");
        InventoryGui.visible = words.Contains("inventory");
        StoreGui.visible = words.Contains("store");
        Call("Update");
    }
}
