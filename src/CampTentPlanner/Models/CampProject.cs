/*
 * Describes a camp plan that can be saved as JSON: people, tents, site items, friend and foe
 * links, and allocations, all tied together by string Ids that default to fresh GUIDs. Tents and
 * site items keep a colour as a "#RRGGBB" string and a size scale, and both are reset from their
 * type when the type changes. Drawing colours are parsed from that string and fall back to the
 * type's default when it can't be read. ValidationService in this document treats a person whose
 * TentId is null as unallocated.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System;
using System.Text.Json;

namespace CampTentPlanner.Models
{
    public class Person
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string; loading from JSON overwrites it through the
        /// setter.
        /// </summary>
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public Gender Gender { get; set; }
        public PersonType PersonType { get; set; }
        public string? TentId { get; set; }
        public string Notes { get; set; } = "";
        public double X { get; set; } = 0.0;
        public double Y { get; set; } = 0.0;

        public Person() { }

        public Person(string name, Gender gender, PersonType personType)
        {
            Name = name;
            Gender = gender;
            PersonType = personType;
        }
    }

    public class Tent
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public TentType TentType { get; set; }
        /// <summary>
        /// This initialiser always uses the green default, whatever TentType ends up as, so an
        /// instance built by the parameterless constructor or by JSON keeps green until Colour is
        /// set or SetTentType runs.
        /// </summary>
        public string Colour { get; set; } = GetDefaultColour(TentType.GreenPatrolTent);
        public string Notes { get; set; } = "";
        public double SizeScale { get; set; } = 1.0;
        public double X { get; set; } = 0.0;
        public double Y { get; set; } = 0.0;

        public Tent() { }

        public Tent(string name, TentType tentType)
        {
            Name = name;
            TentType = tentType;
            Colour = GetDefaultColour(tentType);
        }

        /// <summary>
        /// Use this rather than setting TentType directly so the colour follows the type; any
        /// custom Colour is replaced.
        /// </summary>
        public void SetTentType(TentType tentType)
        {
            TentType = tentType;
            Colour = GetDefaultColour(tentType);
        }

        public string GetTentTypeName()
        {
            return TentType switch
            {
                TentType.GreenPatrolTent => "Green tent",
                TentType.BlueDomeTent => "Blue tent",
                TentType.OrangeHikeTent => "Orange tent",
                TentType.PurpleLeaderTent => "Purple tent",
                TentType.GreyOtherTent => "Grey tent",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// A Colour that can't be parsed (for example "green" or "#FFF") falls back to the default
        /// for the current TentType instead of showing the LightGray that parsing leaves behind.
        /// </summary>
        public System.Windows.Media.Color GetTentColor()
        {
            if (TryParseHexColour(Colour, out var colour))
                return colour;

            return HexToColor(GetDefaultColour(TentType));
        }

        /// <summary>
        /// Accepts only '#' followed by exactly six hex digits, seven characters in all. Example:
        /// "#2196F3" gives red 0x21=33, green 0x96=150, blue 0xF3=243. On any failure colour stays
        /// LightGray and false is returned.
        /// </summary>
        public static bool TryParseHexColour(string? hex, out System.Windows.Media.Color colour)
        {
            colour = System.Windows.Media.Colors.LightGray;
            // The length check comes before the slicing below, so AsSpan can't run past the end of
            // the string.
            if (string.IsNullOrWhiteSpace(hex) || hex.Length != 7 || hex[0] != '#')
                return false;

            if (!byte.TryParse(hex.AsSpan(1, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var red) ||
                !byte.TryParse(hex.AsSpan(3, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var green) ||
                !byte.TryParse(hex.AsSpan(5, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var blue))
            {
                return false;
            }

            colour = System.Windows.Media.Color.FromRgb(red, green, blue);
            return true;
        }

        /// <summary>
        /// The parse result is ignored, so unreadable input yields LightGray instead of throwing.
        /// </summary>
        public static System.Windows.Media.Color HexToColor(string hex)
        {
            TryParseHexColour(hex, out var colour);
            return colour;
        }

        /// <summary>
        /// Types not listed here map to light grey "#C8C8C8", the same fallback SiteItem uses.
        /// </summary>
        public static string GetDefaultColour(TentType tentType) => tentType switch
        {
            TentType.GreenPatrolTent => "#4CAF50",  // Green
            TentType.BlueDomeTent => "#2196F3",     // Blue
            TentType.OrangeHikeTent => "#FF9800",   // Orange
            TentType.PurpleLeaderTent => "#9C27B0", // Purple
            TentType.GreyOtherTent => "#9E9E9E",    // Grey
            _ => "#C8C8C8"
        };
    }

    public class SiteItem
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "";
        public SiteItemType ItemType { get; set; }
        /// <summary>
        /// As with Tent, this default is the mess-tent colour until the constructor or SetItemType
        /// replaces it.
        /// </summary>
        public string Colour { get; set; } = GetDefaultColour(SiteItemType.MessTent);
        public double SizeScale { get; set; } = 1.0;
        public double X { get; set; } = 0.0;
        public double Y { get; set; } = 0.0;

        public SiteItem() { }

        /// <summary>
        /// Unlike SetItemType, the constructor always overwrites SizeScale with the type's default,
        /// for example 1.45 for a mess tent.
        /// </summary>
        public SiteItem(string name, SiteItemType itemType)
        {
            Name = name;
            ItemType = itemType;
            Colour = GetDefaultColour(itemType);
            SizeScale = GetDefaultSizeScale(itemType);
        }

        /// <summary>
        /// A scale the user has already chosen is kept; only a zero or negative scale is replaced.
        /// Example: 2.0 stays 2.0, while 0 on a KitchenTent becomes 1.25.
        /// </summary>
        public void SetItemType(SiteItemType itemType)
        {
            ItemType = itemType;
            Colour = GetDefaultColour(itemType);
            if (SizeScale <= 0)
                SizeScale = GetDefaultSizeScale(itemType);
        }

        public string GetItemTypeName() => ItemType switch
        {
            SiteItemType.MessTent => "Mess Tent",
            SiteItemType.StorageTent => "Storage Tent",
            SiteItemType.FlagPole => "Flag Pole",
            SiteItemType.Fire => "Fire",
            SiteItemType.KitchenTent => "Kitchen Tent",
            SiteItemType.EventShelter => "Event Shelter",
            _ => "Unknown"
        };

        public System.Windows.Media.Color GetItemColor()
        {
            if (TryParseHexColour(Colour, out var colour))
                return colour;

            return Tent.HexToColor(GetDefaultColour(ItemType));
        }

        public static string GetDefaultColour(SiteItemType itemType) => itemType switch
        {
            SiteItemType.MessTent => "#FFFFFF",     // White
            SiteItemType.StorageTent => "#66BB6A",  // High contrast green
            SiteItemType.FlagPole => "#757575",     // Dark gray
            SiteItemType.Fire => "#FF5722",         // Orange-red
            SiteItemType.KitchenTent => "#FFD54F",  // Warm amber
            SiteItemType.EventShelter => "#90CAF9", // Bright sky blue
            _ => "#C8C8C8"
        };

        /// <summary>
        /// Shelters default larger than 1.0; every other item type, and any unlisted one, stays at
        /// 1.0.
        /// </summary>
        public static double GetDefaultSizeScale(SiteItemType itemType) => itemType switch
        {
            SiteItemType.MessTent => 1.45,
            SiteItemType.KitchenTent => 1.25,
            SiteItemType.EventShelter => 1.55,
            _ => 1.0
        };

        private static bool TryParseHexColour(string? hex, out System.Windows.Media.Color colour)
        {
            return Tent.TryParseHexColour(hex, out colour);
        }
    }

    public class FriendLink
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string PersonAId { get; set; } = "";
        public string PersonBId { get; set; } = "";
    }

    public class FoeLink
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string PersonAId { get; set; } = "";
        public string PersonBId { get; set; } = "";
    }

    public class FriendGroup
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public List<string> PersonIds { get; set; } = new();
    }

    public class Allocation
    {
        public string PersonId { get; set; } = "";
        public string? TentId { get; set; }
    }

    public class ValidationWarning
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Message { get; set; } = "";
        public string? AffectedTentId { get; set; }
        public List<string>? AffectedPersonIds { get; set; }
        public WarningType Type { get; set; }
    }

    /// <summary>
    /// This is the root object that is written to and read from JSON.
    /// </summary>
    public class CampProject
    {
        public int SchemaVersion { get; set; } = 1;
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Name { get; set; } = "My Camp";
        /// <summary>
        /// The default date is one week after the moment of creation, in local time.
        /// </summary>
        public DateTime CampDate { get; set; } = DateTime.Now.AddDays(7);
        public List<Tent> Tents { get; set; } = new();
        public List<SiteItem> SiteItems { get; set; } = new();
        public List<Person> People { get; set; } = new();
        public List<FriendLink> FriendLinks { get; set; } = new();
        public List<FoeLink> FoeLinks { get; set; } = new();
        public List<FriendGroup> FriendGroups { get; set; } = new();
        public List<Allocation> Allocations { get; set; } = new();
        public DateTime LastModified { get; set; } = DateTime.Now;

        /// <summary>
        /// System.Text.Json puts JSON properties that match no member here on load and writes them
        /// back on save, so fields this class doesn't know about survive a round trip.
        /// </summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }
}
