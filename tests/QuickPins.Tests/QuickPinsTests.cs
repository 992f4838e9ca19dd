/*
 * Drives the plug-in through Host.Frame lines and checks the pins kept in the map's private list
 * and the messages printed to the console. The static constructor writes a config with edited
 * values, starts the host once and keeps the file as it was then rewritten. xUnit makes a new
 * instance for each test, so the constructor puts in a fresh map and player and sets the General
 * settings back. Binding a key the plug-in has already bound returns the plug-in's own entry, so
 * setting its Value changes what the plug-in reads.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

// The loader creates the plug-in once, so it is loaded once, behind a config file a user has edited, and the
// tests share it one after another.
public class QuickPinsTests
{
    private const string ConfigPath = "BepInEx/config/com.drabevex.quickpins.cfg";
    private static readonly string ConfigWritten;
    private readonly StringWriter output = new StringWriter();

    static QuickPinsTests()
    {
        Directory.CreateDirectory("BepInEx/config");
        // MinDistance 500 is asked for, yet 100 is expected back in the file, the value held in
        // the setting's range; Key = None turns the Hammer key off.
        File.WriteAllText(ConfigPath, "[General]\nMinDistance = 500\n[Hammer Pin]\nKey = None\n");
        Host.Start();
        ConfigWritten = File.ReadAllText(ConfigPath);
    }

    public QuickPinsTests()
    {
        Minimap.instance = new Minimap();
        Player.m_localPlayer = new Player();
        Setting("General", "Enabled", true).Value = true;
        Setting("General", "MinDistance", 0f).Value = 10f;
        Setting("General", "ShowMessage", true).Value = true;
        // Each instance has its own writer, so output holds only this test's map and message
        // lines.
        System.Console.SetOut(output);
    }

    private static ConfigEntry<T> Setting<T>(string section, string key, T value) =>
        Host.Plugin.Config.Bind(section, key, value, "");

    private static List<Minimap.PinData> Pins() =>
        AccessTools.FieldRefAccess<Minimap, List<Minimap.PinData>>("m_pins")(Minimap.instance);

    [Fact]
    public void SettingsAreWrittenAndEditedValuesUsed()
    {
        Assert.Contains("[General]\n\n## Turn the pin keys on or off.\nEnabled = True\n", ConfigWritten);
        Assert.Contains("MinDistance = 100\n", ConfigWritten);
        Assert.Contains("[Portal Pin]\n\n## Key that places a Portal pin", ConfigWritten);

        // One pin a frame, the first kind in keypad order winning; Hammer's key is off, so Dot comes first.
        Host.Frame("0 0 0 Keypad5 Keypad3 Keypad4");
        Assert.Equal(Minimap.PinType.Icon3, Assert.Single(Pins()).m_type);
    }

    [Theory]
    [InlineData("  Camp ", "Camp")]
    [InlineData("   ", "")]
    public void KeyPlacesPinOfItsKindWithTrimmedLabel(string label, string text)
    {
        Setting("Home Pin", "Label", "").Value = label;
        Host.Frame("3 4 5 Keypad2");
        // Put back, because the setting outlives the test and the constructor does not reset it.
        Setting("Home Pin", "Label", "").Value = "";

        Minimap.PinData pin = Assert.Single(Pins());
        Assert.Equal((Minimap.PinType.Icon1, text, "(3, 4, 5)"), (pin.m_type, pin.m_name, pin.m_pos.ToString()));
        Assert.Contains("TopLeft: Placed a Home pin", output.ToString());
    }

    [Fact]
    public void PinOfSameKindNearbyBlocksOnXzPlaneOnly()
    {
        Host.Frame("0 0 0 Keypad1");
        // From (0, 0, 0) to (6, 90, 7) the XZ distance is sqrt(36 + 49), about 9.2, under 10, so
        // the 90 in y does not count and the pin is refused.
        Host.Frame("6 90 7 Keypad1");
        Assert.Single(Pins());
        Assert.Contains("TopLeft: There is already a Fire pin here", output.ToString());

        Host.Frame("1 0 0 Keypad4");
        // Exactly 10 away is allowed, and with MinDistance 0 even the same spot, so the count is
        // the first Fire pin, the other kind's pin and two more Fire pins.
        Host.Frame("10 0 0 Keypad1");
        Setting("General", "MinDistance", 0f).Value = 0f;
        Host.Frame("10 0 0 Keypad1");
        Assert.Equal(4, Pins().Count);
    }

    [Fact]
    public void ShowMessageFalseSilencesBothMessages()
    {
        Setting("General", "ShowMessage", true).Value = false;
        Host.Frame("0 0 0 Keypad1");
        Host.Frame("0 0 0 Keypad1");
        Assert.Single(Pins());
        Assert.DoesNotContain("TopLeft", output.ToString());
    }

    [Fact]
    public void NoPinWhileAScreenIsUpOrPlayerIsDead()
    {
        foreach (string state in "dead chat console textinput mapinput menu inventory store".Split(' '))
        {
            Host.Frame("0 0 0 Keypad1 " + state);
            Assert.Empty(Pins());
        }
        Host.Frame("0 0 0 Keypad1");
        Assert.Single(Pins());
    }

    [Fact]
    public void NoPinWhenDisabledOrWithoutPlayerOrMap()
    {
        Setting("General", "Enabled", true).Value = false;
        Host.Frame("0 0 0 Keypad1");
        Setting("General", "Enabled", true).Value = true;
        Minimap map = Minimap.instance;
        Minimap.instance = null;
        Host.Frame("0 0 0 Keypad1");
        Minimap.instance = map;
        Player.m_localPlayer = null;
        // Update is called directly, since Frame would set the position of the missing player.
        Host.Call("Update");
        Assert.Empty(Pins());
    }
}
