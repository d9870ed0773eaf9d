using UnityEngine;

namespace DiscoveryJournal.Patches
{
}
