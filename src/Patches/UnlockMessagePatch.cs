using DiscoveryJournal.Core;
using DiscoveryJournal.Models;
using HarmonyLib;

namespace DiscoveryJournal.Patches
{
}
