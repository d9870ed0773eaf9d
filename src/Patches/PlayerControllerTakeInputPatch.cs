using DiscoveryJournal.Core;
using DiscoveryJournal.UI;
using HarmonyLib;
using UnityEngine;

namespace DiscoveryJournal.Patches
{
}
