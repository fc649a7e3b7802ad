/*
 * Defines two enums: a person's role and a two-value gender.
 */
using System.Text.Json.Serialization;

namespace CampTentPlanner.Models
{
    public enum PersonType
    {
        Camper,
        Adult,
        YoungLeader
    }

    public enum Gender
    {
        Male,
        Female
    }
}
