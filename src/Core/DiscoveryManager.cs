/*
 * Holds the session's discoveries in insertion order, with a set of type-and-key identities that
 * admits each discovery once. Add appends new unlocks with a rising session index, Restore
 * replaces the whole list from loaded data, and the read-marking methods set IsRead in place on
 * the shared entry objects. EntriesInternal and SeenEntries must change together, and each
 * clearing path resets both and the index counter.
 */
using System;
using System.Collections.Generic;
using DiscoveryJournal.Models;
using UnityEngine;

namespace DiscoveryJournal.Core
{
    internal static class DiscoveryManager
    {
        private static readonly List<DiscoveryEntry> EntriesInternal = new List<DiscoveryEntry>();
        /// <summary>
        /// Identities are "Type:Key" compared ordinally, so the same key under two types, or keys
        /// differing only in case, are separate discoveries.
        /// </summary>
        private static readonly HashSet<string> SeenEntries = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Only Add uses and advances this; restored entries keep the index they were built with.
        /// </summary>
        private static int _nextSessionIndex = 1;

        public static IReadOnlyList<DiscoveryEntry> Entries => EntriesInternal;

        /// <summary>
        /// Returns up to the ten newest entries, newest first: with 15 entries it yields indices 14
        /// down to 5.
        /// </summary>
        public static List<DiscoveryEntry> GetRecentEntries()
        {
            List<DiscoveryEntry> recent = new List<DiscoveryEntry>();

            for (int i = EntriesInternal.Count - 1; i >= 0; i--)
            {
                recent.Add(EntriesInternal[i]);

                if (recent.Count == 10)
                    break;
            }

            return recent;
        }

        /// <summary>
        /// Recounted by a full scan on every read, so each log line that prints it walks the whole
        /// list.
        /// </summary>
        public static int UnreadCount
        {
            get
            {
                int count = 0;

                foreach (DiscoveryEntry entry in EntriesInternal)
                {
                    if (!entry.IsRead)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Returns false for a blank key or an already-seen identity and leaves the list unchanged;
        /// a second Recipe:$a is dropped even if the first was marked read.
        /// </summary>
        public static bool Add(DiscoveryType type, string localizationKey, Sprite icon)
        {
            if (string.IsNullOrWhiteSpace(localizationKey))
            {
                return false;
            }

            string identity = $"{type}:{localizationKey}";
            if (!SeenEntries.Add(identity))
            {
                Plugin.Log?.LogDebug($"Duplicate discovery ignored: {identity}");
                return false;
            }

            DiscoveryEntry entry = new DiscoveryEntry(type, localizationKey, icon, _nextSessionIndex);
            _nextSessionIndex++;

            EntriesInternal.Add(entry);

            Plugin.Log?.LogInfo(
                $"JOURNAL +1 [{type}] {localizationKey} | Total: {EntriesInternal.Count} | Unread: {UnreadCount}");

            return true;
        }

        /// <summary>
        /// A null sequence leaves an empty journal; null entries, blank keys and repeated
        /// identities are skipped, the first occurrence winning, and kept entries are stored as the
        /// same objects.
        /// </summary>
        public static void Restore(IEnumerable<DiscoveryEntry> entries)
        {
            EntriesInternal.Clear();
            SeenEntries.Clear();
            _nextSessionIndex = 1;

            if (entries == null)
            {
                Plugin.Log?.LogInfo("JOURNAL LOAD | Total: 0 | Unread: 0");
                return;
            }

            foreach (DiscoveryEntry entry in entries)
            {
                if (entry == null || string.IsNullOrWhiteSpace(entry.LocalizationKey))
                {
                    continue;
                }

                string identity = $"{entry.Type}:{entry.LocalizationKey}";
                if (!SeenEntries.Add(identity))
                {
                    Plugin.Log?.LogDebug($"Duplicate restored discovery ignored: {identity}");
                    continue;
                }

                EntriesInternal.Add(entry);
            }

            Plugin.Log?.LogInfo($"JOURNAL LOAD | Total: {EntriesInternal.Count} | Unread: {UnreadCount}");
        }

        /// <summary>
        /// Returns how many entries of that type went from unread to read; already-read ones are
        /// not counted.
        /// </summary>
        public static int MarkTypeRead(DiscoveryType type)
        {
            int count = 0;
            foreach (DiscoveryEntry entry in EntriesInternal)
            {
                if (entry.Type == type && !entry.IsRead)
                {
                    entry.IsRead = true;
                    count++;
                }
            }

            Plugin.Log?.LogInfo($"JOURNAL READ [{type}] | Marked: {count} | Unread remaining: {UnreadCount}");
            return count;
        }

        public static int MarkAllRead()
        {
            int count = 0;
            foreach (DiscoveryEntry entry in EntriesInternal)
            {
                if (!entry.IsRead)
                {
                    entry.IsRead = true;
                    count++;
                }
            }

            Plugin.Log?.LogInfo($"JOURNAL READ ALL | Marked: {count} | Unread remaining: {UnreadCount}");
            return count;
        }

        public static void ResetSession()
        {
            EntriesInternal.Clear();
            SeenEntries.Clear();
            _nextSessionIndex = 1;
            Plugin.Log?.LogInfo("Discovery session reset.");
        }
    }
}
