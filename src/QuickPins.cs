/*
 * Lets the local player drop a map pin of one of five types at their own position by pressing a
 * configurable key. Awake binds the general settings and one key and label pair per pin type into
 * PinBinding records. Update polls those records every frame and hands the first pressed one to
 * QuickPin.Place. Place skips the pin when one of the same type lies within MinDistance on the
 * horizontal plane; otherwise it calls the minimap's AddPin by reflection, filling the arguments
 * by position. The static config entries are set in Awake, so Update and QuickPin depend on Awake
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace QuickPins
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class QuickPinsPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.drabevex.quickpins";
        public const string PluginName = "Quick Pins";
        public const string PluginVersion = "1.0.2";

        /// <summary>
        /// Filled in Awake in the order of the AddBinding calls, which is also the order Update
        /// checks the keys in.
        /// </summary>
        private static readonly List<PinBinding> bindings = new List<PinBinding>();

        internal static ConfigEntry<bool> Enabled;
        internal static ConfigEntry<float> MinDistance;
        internal static ConfigEntry<bool> ShowMessage;

        private void Awake()
        {
            Enabled = Config.Bind("General", "Enabled", true, "Turn the pin keys on or off.");
            MinDistance = Config.Bind("General", "MinDistance", 10f,
                new ConfigDescription(
                    "A pin is not placed if a pin of the same type is already within this many meters of you. 0 = always place.",
                    new AcceptableValueRange<float>(0f, 100f)));
            ShowMessage = Config.Bind("General", "ShowMessage", true,
                "Show a message in the top left corner when a pin is placed.");

            // Each call creates its own config section named after the display name, for example
            // "Fire Pin", holding a Key and a Label entry.
            AddBinding(Minimap.PinType.Icon0, "Fire", KeyCode.Keypad1);
            AddBinding(Minimap.PinType.Icon1, "Home", KeyCode.Keypad2);
            AddBinding(Minimap.PinType.Icon2, "Hammer", KeyCode.Keypad3);
            AddBinding(Minimap.PinType.Icon3, "Dot", KeyCode.Keypad4);
            AddBinding(Minimap.PinType.Icon4, "Portal", KeyCode.Keypad5);
        }

        private void AddBinding(Minimap.PinType type, string displayName, KeyCode defaultKey)
        {
            // The label entry defaults to an empty string, which Place passes to AddPin as the pin
            // text.
            ConfigEntry<KeyboardShortcut> key = Config.Bind(displayName + " Pin", "Key", new KeyboardShortcut(defaultKey),
                "Key that places a " + displayName + " pin at your position. Set to None to turn it off.");
            ConfigEntry<string> label = Config.Bind(displayName + " Pin", "Label", "",
                "Text shown next to the pin on the map. Leave empty for no text.");
            bindings.Add(new PinBinding(type, displayName, key, label));
        }

        private void Update()
        {
            if (!Enabled.Value || !QuickPin.CanUseKeys())
            {
                return;
            }

            foreach (PinBinding binding in bindings)
            {
                // A binding whose key is set to None is skipped, so the pin type is turned off
                // without removing it from the list.
                if (binding.Key.Value.MainKey == KeyCode.None)
                {
                    continue;
                }

                if (binding.Key.Value.IsDown())
                {
                    QuickPin.Place(binding);
                    // Returning here places at most one pin per frame; if two bound keys go down
                    // in the same frame, the binding added earlier wins.
                    return;
                }
            }
        }
    }

    internal sealed class PinBinding
    {
        internal readonly Minimap.PinType Type;
        internal readonly string DisplayName;
        internal readonly ConfigEntry<KeyboardShortcut> Key;
        internal readonly ConfigEntry<string> Label;

        internal PinBinding(Minimap.PinType type, string displayName, ConfigEntry<KeyboardShortcut> key, ConfigEntry<string> label)
        {
            Type = type;
            DisplayName = displayName;
            Key = key;
            Label = label;
        }
    }

    internal static class QuickPin
    {
        /// <summary>
        /// Reads the minimap's private pin list, which HasNearbyPin scans for existing pins.
        /// </summary>
        private static readonly AccessTools.FieldRef<Minimap, List<Minimap.PinData>> PinsRef =
            AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins");

        /// <summary>
        /// If no method named AddPin is found this is null, and Place then does nothing.
        /// </summary>
        private static readonly MethodInfo AddPinMethod = AccessTools.Method(typeof(Minimap), "AddPin");

        /// <summary>
        /// Returns false when there is no living local player or no minimap, or while chat, the
        /// console, a text input, the map's text input, the menu, the inventory or the store is
        /// open, so typing into those does not also place pins.
        /// </summary>
        internal static bool CanUseKeys()
        {
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead() || Minimap.instance == null)
            {
                return false;
            }

            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                return false;
            }

            if (Console.IsVisible() || TextInput.IsVisible() || Minimap.InTextInput())
            {
                return false;
            }

            if (Menu.IsVisible() || InventoryGui.IsVisible() || StoreGui.IsVisible())
            {
                return false;
            }

            return true;
        }

        internal static void Place(PinBinding binding)
        {
            Player player = Player.m_localPlayer;
            Minimap minimap = Minimap.instance;
            if (player == null || minimap == null || AddPinMethod == null)
            {
                return;
            }

            Vector3 position = player.transform.position;

            if (HasNearbyPin(minimap, binding.Type, position))
            {
                if (QuickPinsPlugin.ShowMessage.Value)
                {
                    player.Message(MessageHud.MessageType.TopLeft, "There is already a " + binding.DisplayName + " pin here");
                }
                return;
            }

            // A null label becomes empty, and surrounding whitespace is trimmed before it is used
            // as the pin text.
            string label = (binding.Label.Value ?? "").Trim();
            ParameterInfo[] parameters = AddPinMethod.GetParameters();
            // With fewer than five parameters the fixed arguments below cannot be set, so no pin
            // is placed.
            if (parameters.Length < 5)
            {
                return;
            }

            // Parameters after the fifth take their declared default, or a zeroed value for value
            // types; reference-type parameters with no default stay null.
            object[] args = new object[parameters.Length];
            for (int i = 5; i < parameters.Length; i++)
            {
                Type parameterType = parameters[i].ParameterType;
                if (parameters[i].HasDefaultValue)
                {
                    args[i] = parameters[i].DefaultValue;
                }
                else if (parameterType.IsValueType)
                {
                    args[i] = Activator.CreateInstance(parameterType);
                }
            }

            // The first five arguments are filled in a fixed order: position, pin type, label,
            // then true and false.
            args[0] = position;
            args[1] = binding.Type;
            args[2] = label;
            args[3] = true;
            args[4] = false;
            // A sixth parameter of type long is set to 0 even if it declares a different default.
            if (parameters.Length > 5 && parameters[5].ParameterType == typeof(long))
            {
                args[5] = 0L;
            }

            AddPinMethod.Invoke(minimap, args);

            if (QuickPinsPlugin.ShowMessage.Value)
            {
                player.Message(MessageHud.MessageType.TopLeft, "Placed a " + binding.DisplayName + " pin");
            }
        }

        /// <summary>
        /// Only pins of the same type count, and DistanceXZ ignores height. For example, with
        /// MinDistance 10, a Fire pin 6 m east and 30 m above the player gives 6 &lt; 10, so no new
        /// Fire pin is placed. A MinDistance of 0 or less turns the check off.
        /// </summary>
        private static bool HasNearbyPin(Minimap minimap, Minimap.PinType type, Vector3 position)
        {
            float minDistance = QuickPinsPlugin.MinDistance.Value;
            if (minDistance <= 0f)
            {
                return false;
            }

            List<Minimap.PinData> pins = PinsRef(minimap);
            if (pins == null)
            {
                return false;
            }

            foreach (Minimap.PinData pin in pins)
            {
                if (pin.m_type == type && Utils.DistanceXZ(pin.m_pos, position) < minDistance)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
