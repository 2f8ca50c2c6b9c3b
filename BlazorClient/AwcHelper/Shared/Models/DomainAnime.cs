/*
 * One row of the anime data files as System.Text.Json reads it, with enum values held as their
 * names.
 */
using System.Text.Json.Serialization;

namespace AwcHelper.Shared.Models
{
    /// <summary>
    /// One anime as the data files hold it; names of enum values are written as text.
    /// </summary>
    public class DomainAnime
    {
        public string Title { get; set; } = "";
        public AnimeType Type { get; set; }
        public AnimeStatus Status { get; set; }
        /// <summary>
        /// Numeric and date fields are nullable, so a record that lacks one keeps null rather than
        /// zero or a default date.
        /// </summary>
        public int? Episodes { get; set; }
        public int? MinutesPerEpisode { get; set; }
        public DateTime? AiredFrom { get; set; }
        public DateTime? AiredTo { get; set; }
        public Season? Season { get; set; }
        public int? Year { get; set; }
        /// <summary>
        /// DayOfWeek belongs to the runtime and cannot carry the attribute itself, so the converter
        /// is set on this property; the three enums below carry it on their types.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public DayOfWeek? BroadcastDay { get; set; }
        public double? Score { get; set; }
        public int? Rank { get; set; }
        public int? Popularity { get; set; }
        /// <summary>
        /// Lists start empty, so a record with no key for a tag list still gives an empty list to
        /// enumerate.
        /// </summary>
        public List<string> Genres { get; set; } = new();
        public List<string> ExplicitGenres { get; set; } = new();
        public List<string> Themes { get; set; } = new();
        public List<string> Demographics { get; set; } = new();
        public List<string> Studios { get; set; } = new();
        public bool Airing { get; set; }
    }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AnimeType { TV, Movie, OVA, ONA, Special, Music }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AnimeStatus { FinishedAiring, CurrentlyAiring, NotYetAired }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum Season { Winter, Spring, Summer, Fall }
}
