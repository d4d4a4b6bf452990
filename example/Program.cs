// The host's part, which cannot run here: the loader wakes the plugin, the game loads its prefabs,
// frames run, and cloned items start. Everything goes through the stand-ins of stubs/.
using System;
using RunicBarrier;
using SideLoader;
using UnityEngine;

// The loader.
GameObject host = new GameObject("BepInEx_Manager");
host.AddComponent<RunicBarrierPlugin>();
host.SendMessage("Awake");

// The game's load: the "RunicBarrier" status effect, whose FXPrefab has an "Ember" child.
StatusEffect status = new GameObject("RunicBarrier").AddComponent<StatusEffect>();
status.FXPrefab = new GameObject("RunicBarrierFX").transform;
Particles("Ember", status.FXPrefab, new Color(0.35f, 0.7f, 1f));
ResourcesPrefabManager.Instance.StatusEffectPrefabs["RunicBarrier"] = status;

// Frames: the VFX prefab, and one of 96..102, enter SideLoader's cache on the third.
for (int frame = 1; frame <= 5; frame++)
{
    if (frame == 3)
    {
        GameObject vfx = new GameObject("B04_Lion_RunicBlockVFX");
        Particles("Runes", vfx.transform, new Color(0.4f, 0.8f, 1f, 0.5f));
        Child("Glow", vfx.transform).AddComponent<Light>().color = new Color(0.4f, 0.8f, 1f);
        Child("Shards", vfx.transform).SetActive(false);
        SL_PlayVFX.VfxSystemCache[SL_PlayVFX.VFXPrefabs.B04_Lion_RunicBlockVFX] = vfx;

        GameObject other = new GameObject("Sparks");
        Child("Trail", other.transform);
        SL_PlayVFX.VfxSystemCache[(SL_PlayVFX.VFXPrefabs)98] = other;
    }
    host.SendMessage("Update");
}

// Cloned items: one still named in the UID form, one named otherwise.
StartItem("2000010_IronSword_abcdefghij");
StartItem("Iron Sword (Clone)");

static GameObject Child(string name, Transform parent)
{
    GameObject go = new GameObject(name);
    go.transform.SetParent(parent);
    return go;
}

static void Particles(string name, Transform parent, Color colour)
{
    GameObject go = Child(name, parent);
    go.AddComponent<ParticleSystem>().main.startColor.color = colour;
    Material material = new Material { name = name + "_mat", shader = new Shader { name = "Particles/Additive" } };
    material.SetColor("_TintColor", colour);
    material.SetTexture("_MainTex", new Texture { name = name + "_tex" });
    go.AddComponent<ParticleSystemRenderer>().sharedMaterial = material;
}

static void StartItem(string cloneName)
{
    Item item = new GameObject(cloneName).AddComponent<Item>();
    item.ItemID = 2000010;
    item.Name = "Iron Sword";
    item.UID = "abcdefghijklmn";
    item.gameObject.SendMessage("Start");
    Console.WriteLine("item after Start: " + item.name);
}
