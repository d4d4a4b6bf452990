/*
 * These tests drive the plugin through the stubs, as the example does. The plugin is created once;
 * each test then builds game objects, sends Start or Update through SendMessage, and compares the
 * console output captured by Logged. Fresh resets a patch class's static counters, so rename
 * numbering and map attempts start over for the tests that call it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RunicBarrier;
using SideLoader;
using UnityEngine;
using Xunit;

// One class, so the tests run one at a time over the plugin's session statics.
public class PluginTests
{
    private static readonly GameObject Host;

    // The loader's part, once: the plugin is created and sent Awake.
    static PluginTests()
    {
        // Runs once, before the first test uses the class, so PatchAll is applied a single time
        // and every test shares this one plugin.
        Host = new GameObject("BepInEx_Manager");
        Host.AddComponent<RunicBarrierPlugin>();
        Host.SendMessage("Awake");
    }

    private static string Logged(Action act)
    {
        // The stub log source writes to Console.Out, so swapping the writer captures each plugin
        // line; finally restores the console even when act throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try { act(); }
        finally { Console.SetOut(console); }
        return log.ToString();
    }

    // Sets a patch class's session state (its private static fields) back to the start.
    private static void Fresh(string type)
    {
        // Each field gets Activator.CreateInstance of its type: zero or false for value types, a
        // new object for classes, which need a public parameterless constructor or this throws.
        foreach (FieldInfo f in typeof(RunicBarrierPlugin).Assembly.GetType("RunicBarrier." + type)
                     .GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => !f.IsInitOnly && !f.IsLiteral))
            f.SetValue(null, Activator.CreateInstance(f.FieldType));
    }

    private static Item Start(string cloneName, string uid)
    {
        Item item = new GameObject(cloneName).AddComponent<Item>();
        item.ItemID = 2000010;
        item.Name = "Iron Sword";
        item.UID = uid;
        item.gameObject.SendMessage("Start");
        return item;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    private static StatusEffect Status(bool emberHasParticles)
    {
        StatusEffect status = new GameObject("RunicBarrier").AddComponent<StatusEffect>();
        status.FXPrefab = new GameObject("FX").transform;
        GameObject ember = Child("Ember", status.FXPrefab.gameObject);
        // The map test expects this colour as #FF8000: 1 gives FF, 0.5 gives 80 (128) and 0 gives
        // 00.
        if (emberHasParticles) ember.AddComponent<ParticleSystem>().main.startColor.color = new Color(1f, 0.5f, 0f);
        return status;
    }

    // The game's load: the status effect, the VFX prefab, and 97 of the seven others.
    private static void Load(StatusEffect status)
    {
        // Both registries are static and shared by all tests, so each load clears them first; a
        // null status leaves no entry for GetStatusEffectPrefab to find.
        ResourcesPrefabManager.Instance.StatusEffectPrefabs.Clear();
        if (status) ResourcesPrefabManager.Instance.StatusEffectPrefabs["RunicBarrier"] = status;
        // Root, Runes, Glow and Shards are the four transforms the map test counts.
        GameObject vfx = new GameObject("B04_Lion_RunicBlockVFX");
        Child("Runes", vfx).AddComponent<ParticleSystem>();
        Child("Glow", vfx).AddComponent<Light>();
        Child("Shards", vfx).SetActive(false);
        SL_PlayVFX.VfxSystemCache.Clear();
        SL_PlayVFX.VfxSystemCache[SL_PlayVFX.VFXPrefabs.B04_Lion_RunicBlockVFX] = vfx;
        // Only 97 of 96..102 is filled, which leaves the six NOT IN CACHE lines the map test
        // counts.
        SL_PlayVFX.VfxSystemCache[(SL_PlayVFX.VFXPrefabs)97] = new GameObject("Sparks");
    }

    private static string Poll(int frames) => Logged(() => { for (int i = 0; i < frames; i++) Host.SendMessage("Update"); });

    [Fact]
    public void StartAndNameSync_UidFormNameIsRenamedAndLogged()
    {
        Fresh("Item_Start_NameSync");
        Item item = null;
        // After Fresh, this rename is logged as (1/5); the name's short UID abcdefghij becomes the
        // full abcdefghijklmn that ToShortString gives.
        string log = Logged(() => item = Start("2000010_IronSword_abcdefghij", "abcdefghijklmn"));
        Assert.Equal("2000010_IronSword_abcdefghijklmn", item.name);
        Assert.Equal("[Message:RunicBarrier] [NameSync] (1/5) renamed '2000010_IronSword_abcdefghij'"
            + " -> '2000010_IronSword_abcdefghijklmn' to match the other clients" + Environment.NewLine, log);
    }

    [Fact]
    public void NameSync_LeavesOtherNamesAgreeingFormsAndItemsWithoutUidAlone()
    {
        // No rename happens: the first name is not in the UID form, the second already equals
        // ToShortString, and the third has a null UID.
        string log = Logged(() =>
        {
            Assert.Equal("Iron Sword (Clone)", Start("Iron Sword (Clone)", "abcdefghijklmn").name);
            Assert.Equal("2000010_IronSword_abcdefghij", Start("2000010_IronSword_abcdefghij", "abcdefghij").name);
            Assert.Equal("2000010_IronSword_abcdefghij", Start("2000010_IronSword_abcdefghij", null).name);
        });
        Assert.Equal("", log);
    }

    [Fact]
    public void NameSync_LogStopsAfterTheFifthRenameWhileRenamesGoOn()
    {
        Fresh("Item_Start_NameSync");
        Item[] items = null;
        // All seven names lack their UID's xyz ending, so all seven are renamed, but only five
        // lines are logged.
        string log = Logged(() => items = Enumerable.Range(0, 7)
            .Select(i => Start("2000010_IronSword_abcdefghi" + i, "abcdefghi" + i + "xyz")).ToArray());
        Assert.All(items, item => Assert.Equal(item.ToShortString(), item.name));
        Assert.Equal(5, log.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries).Length);
        Assert.Contains("(5/5)", log);
    }

    [Fact]
    public void VfxMap_ReportsOnceWhenThePrefabIsCached()
    {
        Fresh("VFXMap");
        Load(Status(true));
        string log = Poll(1);
        Assert.StartsWith("[Message:RunicBarrier] [RunicBarrier] vfx map: THE AURA'S COLOUR, to match - Ember startColor Color #FF8000", log);
        Assert.Contains("vfx map, B04_Lion_RunicBlockVFX: root 'B04_Lion_RunicBlockVFX', 4 transform(s)", log);
        Assert.Contains("Shards [INACTIVE]", log);
        Assert.Contains("particles: loop=", log);
        Assert.Contains("light: Point", log);
        Assert.Contains("also: 97 - 1 transform(s), no children", log);
        Assert.Equal(6, log.Split("NOT IN CACHE").Length - 1);
        Assert.Equal("", Poll(1));
    }

    [Fact]
    public void VfxMap_GivesUpOnTheFifteenthEmptyPollThenStaysSilent()
    {
        Fresh("VFXMap");
        SL_PlayVFX.VfxSystemCache.Clear();
        // Fourteen empty polls stay silent and the fifteenth warns; after that, even a full load
        // and three more polls log nothing.
        Assert.Equal("", Poll(14));
        Assert.Equal("[Warning:RunicBarrier] [RunicBarrier] vfx map gave up: B04_Lion_RunicBlockVFX never appeared"
            + " in SideLoader's cache after 15 attempts." + Environment.NewLine, Poll(1));
        Load(Status(true));
        Assert.Equal("", Poll(3));
    }

    [Fact]
    public void VfxMap_WithoutAnEmberColourStillReportsTheHierarchy()
    {
        // The second case keeps the Ember child but gives it no ParticleSystem.
        foreach ((StatusEffect status, string line) in new[] { (null, "could not read Ember's colour"),
                     (Status(false), "no 'Ember' child under RunicBarrier's FXPrefab.") })
        {
            Fresh("VFXMap");
            Load(status);
            string log = Poll(1);
            Assert.StartsWith("[Message:RunicBarrier] [RunicBarrier] vfx map: " + line, log);
            Assert.Contains("vfx map, B04_Lion_RunicBlockVFX: root", log);
        }
    }
}
