// Stand-in for the game's own classes, in the global namespace as the game has them: what the
// plugin, the example and the tests call, and no game logic beyond it.
using System.Collections.Generic;
using UnityEngine;

public class Item : MonoBehaviour
{
    public int ItemID;
    public string UID;
    private string m_name;

    public string Name { get => m_name; set => m_name = value; }

    public string ToShortString() => ItemID + "_" + Name.Replace(" ", string.Empty) + "_" + UID;

    // Called by the engine; the game's own start-up work is not stood in for.
    private void Start() { }
}

public class StatusEffect : MonoBehaviour
{
    public Transform FXPrefab;
}

public class ResourcesPrefabManager
{
    public static ResourcesPrefabManager Instance { get; } = new ResourcesPrefabManager();

    // Filled by the game's load, by status identifier.
    public readonly Dictionary<string, StatusEffect> StatusEffectPrefabs = new Dictionary<string, StatusEffect>();

    public StatusEffect GetStatusEffectPrefab(string identifier) => StatusEffectPrefabs.TryGetValue(identifier, out StatusEffect s) ? s : null;
}
