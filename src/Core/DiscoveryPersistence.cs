/*
 * Stores the journal as one text value in the player's custom data dictionary and rebuilds it on
 * load. Each line after a header holds an entry's numeric type, read flag and Base64 key; icons
 * and session indexes are not saved. Loading parses into fresh entries, passes them to
 * DiscoveryManager.Restore, then runs DiscoveryIconResolver.ResolveAll to re-attach icons. A
 * missing, unrecognised or unparseable save resets the journal instead of keeping the previous
 * character's entries.
 */
using System.Collections.Generic;
using System.Text;
using DiscoveryJournal.Models;
using UnityEngine;

namespace DiscoveryJournal.Core
{
    internal static class DiscoveryPersistence
    {
        private const string SaveKey = "com.tordania.discoveryjournal.journal.v1";
        private const string Header = "DJ1";

        /// <summary>
        /// Does nothing when there is no player or custom data, leaving any stored value as it was.
        /// </summary>
        public static void SaveToPlayer(Player player)
        {
            if (player == null || player.m_customData == null)
            {
                return;
            }

            try
            {
                StringBuilder builder = new StringBuilder();
                // AppendLine may end the header with "\r\n", which is why loading trims '\r' from
                // each line.
                builder.AppendLine(Header);

                foreach (DiscoveryEntry entry in DiscoveryManager.Entries)
                {
                    // Base64 keeps a '|' or newline inside a key from breaking the record; Recipe
                    // (2), read, key "ab" is written as 2|1|YWI=.
                    string encodedKey = System.Convert.ToBase64String(
                        Encoding.UTF8.GetBytes(entry.LocalizationKey));

                    builder
                        .Append((int)entry.Type).Append('|')
                        .Append(entry.IsRead ? '1' : '0').Append('|')
                        .Append(encodedKey).Append('\n');
                }

                player.m_customData[SaveKey] = builder.ToString();
                Plugin.Log?.LogInfo(
                    $"JOURNAL SAVE | Total: {DiscoveryManager.Entries.Count} | " +
                    $"Unread: {DiscoveryManager.UnreadCount}");
            }
            catch (System.Exception exception)
            {
                Plugin.Log?.LogError($"Failed to save Discovery Journal data: {exception}");
            }
        }

        public static void LoadFromPlayer(Player player)
        {
            if (player == null || player.m_customData == null)
            {
                DiscoveryManager.ResetSession();
                return;
            }
            string value;
            if (!player.m_customData.TryGetValue(SaveKey, out value))
            {
                DiscoveryManager.ResetSession();
                Plugin.Log?.LogInfo("JOURNAL LOAD | No saved journal data for this character.");
                return;
            }

            try
            {
                string[] lines = value.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (lines.Length == 0 || lines[0].TrimEnd('\r') != Header)
                {
                    Plugin.Log?.LogWarning("Discovery Journal save data has an unsupported format.");
                    DiscoveryManager.ResetSession();
                    return;
                }

                List<DiscoveryEntry> restoredEntries = new List<DiscoveryEntry>();
                for (int i = 1; i < lines.Length; i++)
                {
                    // The limit of three keeps any further '|' inside the last field; lines with
                    // fewer parts, a non-numeric type or a number outside DiscoveryType are
                    // skipped.
                    string[] parts = lines[i].TrimEnd('\r').Split(new[] { '|' }, 3);
                    int typeValue;
                    if (parts.Length != 3 || !int.TryParse(parts[0], out typeValue) || !System.Enum.IsDefined(typeof(DiscoveryType), typeValue))
                    {
                        continue;
                    }

                    DiscoveryType type = (DiscoveryType)typeValue;
                    // Any value other than "1" loads as unread.
                    bool isRead = parts[1] == "1";
                    string localizationKey;

                    try
                    {
                        localizationKey = Encoding.UTF8.GetString(System.Convert.FromBase64String(parts[2]));
                    }
                    catch
                    {
                        // A damaged entry is skipped; all valid discoveries still load.
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(localizationKey))
                    {
                        // Session index 0 and no icon; ResolveAll below fills in the icon.
                        restoredEntries.Add(new DiscoveryEntry(type, localizationKey, null, 0) { IsRead = isRead });
                    }
                }

                // ResolveAll reads DiscoveryManager.Entries, so it must run after Restore has
                // installed the new list.
                DiscoveryManager.Restore(restoredEntries);
                DiscoveryIconResolver.ResolveAll();
            }
            catch (System.Exception exception)
            {
                Plugin.Log?.LogError($"Failed to load Discovery Journal data: {exception}");
                DiscoveryManager.ResetSession();
            }
        }
    }
}
