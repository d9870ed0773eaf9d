/*
 * Discovery categories; saves store their integer values, so member order matters.
 */
namespace DiscoveryJournal.Models
{
    internal enum DiscoveryType
    {
        Item,
        Material,
        Recipe,
        BuildPiece
    }
}
