/*
 * Enumerates six warning kinds covering who shares with whom, unallocated people and foe
 * conflicts.
 */
namespace CampTentPlanner.Models
{
    public enum WarningType
    {
        MixedGenderCampers,
        CamperWithAdult,
        CamperWithYoungLeader,
        YoungLeaderWithInsufficientAdults,
        UnallocatedPeople,
        FoeConflict
    }
}
