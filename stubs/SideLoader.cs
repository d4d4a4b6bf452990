// Stand-in for SideLoader, a mod library of the game: the VFX prefab names and the cache of VFX
// systems that the game's load fills.
using System.Collections.Generic;
using UnityEngine;

namespace SideLoader
{
    public class SL_PlayVFX
    {
        // Only the prefab the plugin names; 96..102 stay unnamed.
        public enum VFXPrefabs
        {
            B04_Lion_RunicBlockVFX = 12
        }

        public static readonly Dictionary<VFXPrefabs, GameObject> VfxSystemCache = new Dictionary<VFXPrefabs, GameObject>();

        public static GameObject GetVfxSystem(VFXPrefabs which) => VfxSystemCache.TryGetValue(which, out GameObject go) ? go : null;
    }
}
