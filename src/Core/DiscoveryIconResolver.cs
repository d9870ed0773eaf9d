/*
 * Attaches icon sprites to journal entries by looking them up in loaded game data. ResolveAll
 * walks DiscoveryManager.Entries, sends each entry by type to an item-database or build-piece
 * search keyed on its localization key, and sets the icon on a match. Unmatched entries keep their
 * current icon and are counted and logged as missing. LoadFromPlayer calls it after Restore, since
 * restored entries have no icon.
 */
using DiscoveryJournal.Models;
using UnityEngine;

namespace DiscoveryJournal.Core
{
    internal static class DiscoveryIconResolver
    {
        public static void ResolveAll()
        {
            int resolved = 0, missing = 0;

            foreach (DiscoveryEntry entry in DiscoveryManager.Entries)
            {
                Sprite icon = ResolveIcon(entry.Type, entry.LocalizationKey);
                if (icon != null)
                {
                    entry.SetIcon(icon);
                    resolved++;
                }
                else
                {
                    missing++;
                    Plugin.Log?.LogWarning(
                        $"JOURNAL ICON MISSING [{entry.Type}] {entry.LocalizationKey}");
                }
            }

            Plugin.Log?.LogInfo($"JOURNAL ICONS | Resolved: {resolved} | Missing: {missing}");
        }

        private static Sprite ResolveIcon(DiscoveryType type, string localizationKey)
        {
            // Item, Material and Recipe share the item lookup, BuildPiece searches pieces, and any
            // other type yields null.
            switch (type)
            {
                case DiscoveryType.Item:
                case DiscoveryType.Material:
                case DiscoveryType.Recipe:
                    return ResolveItemIcon(localizationKey);

                case DiscoveryType.BuildPiece:
                    return ResolvePieceIcon(localizationKey);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the icon of the first ObjectDB item whose shared name equals the key exactly;
        /// while ObjectDB does not exist yet, every item entry stays missing.
        /// </summary>
        private static Sprite ResolveItemIcon(string localizationKey)
        {
            if (ObjectDB.instance == null)
            {
                return null;
            }

            foreach (GameObject prefab in ObjectDB.instance.m_items)
            {
                if (prefab == null)
                {
                    continue;
                }

                ItemDrop item = prefab.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null)
                {
                    continue;
                }

                if (item.m_itemData.m_shared.m_name != localizationKey)
                {
                    continue;
                }

                return item.m_itemData.GetIcon();
            }

            return null;
        }

        private static Sprite ResolvePieceIcon(string localizationKey)
        {
            // FindObjectsOfTypeAll also returns inactive and prefab Pieces, so unplaced pieces can
            // still supply icons; the first name match wins.
            foreach (Piece piece in Resources.FindObjectsOfTypeAll<Piece>())
            {
                if (piece == null)
                {
                    continue;
                }

                if (piece.m_name != localizationKey)
                {
                    continue;
                }

                return piece.m_icon;
            }

            return null;
        }
    }
}
