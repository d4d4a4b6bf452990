using System;
using HarmonyLib;
using UnityEngine;

namespace RunicBarrier
{
    // -----------------------------------------------------------------
    // NAME SYNC - Item.Start()
    //
    // A cloned item may be left named
    //     <ItemID>_<NameWithoutSpaces>_<first 10 chars of UID>
    // After Start, such a name is replaced with ToShortString(), so the object
    // name is the same on every peer. The expected UID-based name is rebuilt
    // from the item's fields rather than matched by string replacement.
    //
    // The raw name is read from m_name rather than the `Name` property.
    // -----------------------------------------------------------------
    [HarmonyPatch(typeof(Item), "Start")]
    internal static class Item_Start_NameSync
    {
        /// <summary>
        /// Caps the rename log at LOG_LIMIT messages for the whole session, not per item.
        /// </summary>
        private static int _logged;
        private const int LOG_LIMIT = 5;

        /// <summary>
        /// Reads the backing field directly, so the rebuilt name uses the same text the clone name
        /// was built from.
        /// </summary>
        private static readonly AccessTools.FieldRef<Item, string> ItemRawName =
            AccessTools.FieldRefAccess<Item, string>("m_name");

        /// <summary>
        /// Runs after other postfixes so any rename they make is seen and left alone unless it
        /// still matches fromUID.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Postfix(Item __instance)
        {
            try
            {
                if (!__instance || string.IsNullOrEmpty(__instance.UID)) return;
                string raw = ItemRawName(__instance);
                if (string.IsNullOrEmpty(raw)) return;

                // Names use at most ten UID characters; a shorter UID is used whole.
                string uidPrefix = __instance.UID.Length > 10 ? __instance.UID.Substring(0, 10) : __instance.UID;
                // For example ItemID 2000010 with name "Iron Sword" and UID "abcdefghijklmn" gives
                // 2000010_IronSword_abcdefghij.
                string fromUID = __instance.ItemID + "_" + raw.Replace(" ", string.Empty) + "_" + uidPrefix;
                string expected = __instance.ToShortString();

                // Only an exact UID-style name is replaced, so names set on purpose elsewhere are
                // left as they are; nothing happens when both forms already agree.
                if (__instance.name != fromUID || fromUID == expected) return;

                __instance.name = expected;

                if (_logged < LOG_LIMIT)
                {
                    _logged++;
                    RunicBarrierPlugin.Log.LogMessage("[NameSync] (" + _logged + "/" + LOG_LIMIT + ") renamed '"
                        + fromUID + "' -> '" + expected + "' to match the other clients");
                }
            }
            catch (Exception e)
            {
                // Errors are caught so one bad item cannot break the game's Start for the rest.
                RunicBarrierPlugin.Log.LogError("[NameSync] rename check threw: " + e);
            }
        }
    }
}
