/*
 * One journal record: type, key and session index are fixed at construction, the read flag can be
 * set freely, and the icon can only be replaced by a non-null sprite, never cleared.
 */
using UnityEngine;

namespace DiscoveryJournal.Models
{
    internal sealed class DiscoveryEntry
    {
        public DiscoveryType Type { get; }
        public string LocalizationKey { get; }
        public Sprite Icon { get; private set; }
        public int SessionIndex { get; }
        public bool IsRead { get; set; }

        public DiscoveryEntry(DiscoveryType type, string localizationKey, Sprite icon, int sessionIndex)
        {
            Type = type;
            LocalizationKey = localizationKey;
            Icon = icon;
            SessionIndex = sessionIndex;
            IsRead = false;
        }

        public void SetIcon(Sprite icon)
        {
            if (icon != null)
            {
                Icon = icon;
            }
        }
    }
}
