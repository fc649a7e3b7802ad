/*
 * Enumerates six kinds of site item, such as tents, fires and flagpoles.
 */
namespace CampTentPlanner.Models
{
    public enum SiteItemType
    {
        MessTent,
        StorageTent,
        FlagPole,
        Fire,
        KitchenTent,
        EventShelter,
    }
}
