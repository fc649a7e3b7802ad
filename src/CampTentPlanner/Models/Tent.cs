/*
 * Enumerates five tent types, each named with a colour and a role.
 */
using System.Text.Json.Serialization;

namespace CampTentPlanner.Models
{
    public enum TentType
    {
        GreenPatrolTent,
        BlueDomeTent,
        OrangeHikeTent,
        PurpleLeaderTent,
        GreyOtherTent
    }
}
