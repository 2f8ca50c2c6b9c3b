/*
 * Four tag filters for the anime table, each built on TagFilterComponent and given three things: a
 * label, a selector for one of DomainAnime's tag lists, and the fixed tags it offers to pick from.
 */
namespace AwcHelper.BlazorShared.Components
{
    /// <summary>
    /// Each selector reads a different list of the same record, so these filters work on separate
    /// tag sets.
    /// </summary>
    public class GenresComponent : TagFilterComponent
    {
        public GenresComponent() : base("Genres", a => a.Genres,
            "Action", "Adventure", "Comedy", "Drama", "Fantasy", "Mystery", "Romance", "Sci-Fi", "Slice of Life", "Sports") { }
    }

    public class ExplicitGenresComponent : TagFilterComponent
    {
        public ExplicitGenresComponent() : base("Explicit genres", a => a.ExplicitGenres, "Ecchi", "Erotica", "Hentai") { }
    }

    public class ThemesComponent : TagFilterComponent
    {
        public ThemesComponent() : base("Themes", a => a.Themes,
            "Historical", "Isekai", "Mecha", "Military", "Music", "Psychological", "School", "Space", "Super Power", "Time Travel") { }
    }

    public class DemographicsComponent : TagFilterComponent
    {
        public DemographicsComponent() : base("Demographics", a => a.Demographics, "Josei", "Kids", "Seinen", "Shoujo", "Shounen") { }
    }
}
