/*
 * UI tests of the anime table page, rendered at the root route with its data files served from the
 * test output folder. The constructor loads the table and waits for all six rows. Each test then
 * drives the filter components through their MudBlazor inputs and reads back the Title cells.
 */
using AwcHelper.BlazorClient.Pages;
using AwcHelper.BlazorShared.Components;
using AwcHelper.Shared.Models;
using Bunit;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Xunit;

namespace BlazorClient.Tests;

public class AnimeTableTests : ClientTest
{
    private readonly IRenderedComponent<App> cut;

    public AnimeTableTests()
    {
        // Each file under AnimeJsons becomes an answer at its relative path, resolved against the
        // test HttpClient's base address.
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "AnimeJsons")))
            Http.Answers["http://localhost/AnimeJsons/" + Path.GetFileName(file)] = File.ReadAllText(file);
        cut = RenderAt("/");
        // Loading is asynchronous, so the wait retries for up to five seconds until the count
        // label shows all six rows.
        cut.WaitForAssertion(() => Assert.Contains("6 results", cut.Markup), TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Titles in display order; the assertions compare whole arrays, so row order matters as well.
    /// </summary>
    private string[] Titles() => cut.FindAll("td[data-label=Title]").Select(c => c.TextContent.Trim()).ToArray();

    /// <summary>
    /// Takes the first button whose trimmed text matches exactly; Wait blocks until the click's
    /// handlers finish.
    /// </summary>
    private void Click(string text) => cut.FindAll("button").First(b => b.TextContent.Trim() == text).ClickAsync(new()).Wait();

    /// <summary>
    /// Sets one input of a filter as a user's pick would, through the input's change callback.
    /// </summary>
    private static Action<IRenderedComponent<App>> Set<TFilter, TInput, T>(Func<TInput, EventCallback<T>> changed, T value, int input = 0)
        where TFilter : class, IComponent where TInput : IComponent =>
        page => page.InvokeAsync(() => changed(page.FindComponent<TFilter>().FindComponents<TInput>()[input].Instance).InvokeAsync(value)).Wait();

    [Fact]
    public void Loads_every_data_file_and_shows_all_rows()
    {
        // The config file is fetched first, then each data file in turn, and no other request is
        // sent.
        Assert.Equal(new[] { "GET http://localhost/AnimeJsons/config.json", "GET http://localhost/AnimeJsons/anime1.json", "GET http://localhost/AnimeJsons/anime2.json" }, Http.Sent);
        Assert.Equal(new[] { "Cowboy Bebop", "Frieren: Beyond Journey's End", "Your Name", "One Piece", "Prison School", "Kaguya-sama: Love is War" }, Titles());
        // Your Name's genres are joined with a comma and a space. The Comedy and Romance case
        // drops this row although it lists Romance, so a tag filter keeps only rows that hold
        // every picked tag.
        Assert.Equal("Drama, Romance", cut.FindAll("td[data-label=Genres]")[2].TextContent);
    }

    [Fact]
    public void Filter_keeps_the_rows_that_every_set_filter_keeps_and_reset_shows_all()
    {
        // Set finds the filter component, takes the input-th input of the given type inside it,
        // and invokes that input's change callback on the renderer's dispatcher. Index 1 means the
        // second input of that type, as in the between and total-duration cases.
        var cases = new (Action<IRenderedComponent<App>> set, string[] kept)[]
        {
            (Set<BeganAiringComponent, MudDatePicker, DateTime?>(p => p.DateChanged, new DateTime(2016, 8, 26)), new[] { "Frieren: Beyond Journey's End", "Your Name", "Kaguya-sama: Love is War" }),
            (Set<FinishedAiringComponent, MudDatePicker, DateTime?>(p => p.DateChanged, new DateTime(2000, 1, 1)), new[] { "Cowboy Bebop" }),
            (Set<BeganAiringBetweenComponent, MudDatePicker, DateTime?>(p => p.DateChanged, new DateTime(2000, 1, 1), 1), new[] { "Cowboy Bebop", "One Piece" }),
            (Set<EpisodesComponent, MudNumericField<int?>, int?>(f => f.ValueChanged, 20), new[] { "Cowboy Bebop", "Frieren: Beyond Journey's End" }),
            (Set<TotalDurationComponent, MudNumericField<int?>, int?>(f => f.ValueChanged, 300, 1), new[] { "Your Name", "Prison School", "Kaguya-sama: Love is War" }),
            (Set<BroadcastComponent, MudSelect<DayOfWeek?>, DayOfWeek?>(s => s.ValueChanged, DayOfWeek.Saturday), new[] { "Cowboy Bebop", "Prison School", "Kaguya-sama: Love is War" }),
            (Set<AiredSeasonComponent, MudSelect<Season?>, Season?>(s => s.ValueChanged, Season.Fall), new[] { "Frieren: Beyond Journey's End", "One Piece" }),
            (Set<EnumFieldsComponent, MudSelect<AnimeType?>, AnimeType?>(s => s.ValueChanged, AnimeType.Movie), new[] { "Your Name" }),
            (Set<ScoreRankPopComponent, MudNumericField<int?>, int?>(f => f.ValueChanged, 20), new[] { "Frieren: Beyond Journey's End", "Your Name" }),
            (Set<TextComponent, MudTextField<string>, string>(f => f.ValueChanged, "BEBOP"), new[] { "Cowboy Bebop" }),
            (Set<ProductionComponent, MudSelect<string>, string>(s => s.ValueChanged, "Madhouse"), new[] { "Frieren: Beyond Journey's End" }),
            (Set<GenresComponent, MudSelect<string>, IEnumerable<string>>(s => s.SelectedValuesChanged, new[] { "Comedy", "Romance" }), new[] { "Kaguya-sama: Love is War" }),
            (Set<ExplicitGenresComponent, MudSelect<string>, IEnumerable<string>>(s => s.SelectedValuesChanged, new[] { "Ecchi" }), new[] { "Prison School" }),
            (Set<ThemesComponent, MudSelect<string>, IEnumerable<string>>(s => s.SelectedValuesChanged, new[] { "School" }), new[] { "Prison School", "Kaguya-sama: Love is War" }),
            (Set<DemographicsComponent, MudSelect<string>, IEnumerable<string>>(s => s.SelectedValuesChanged, new[] { "Shounen" }), new[] { "Frieren: Beyond Journey's End", "One Piece" }),
            (page =>
            {
                // Filters set together keep only the rows that pass all of them. Indexes count per
                // input type, so the double field here is reached at index 0 even though the same
                // component also holds an int field.
                Set<BooleanComponent, MudSelect<bool?>, bool?>(s => s.ValueChanged, false)(page);
                Set<EnumFieldsComponent, MudSelect<AnimeStatus?>, AnimeStatus?>(s => s.ValueChanged, AnimeStatus.FinishedAiring)(page);
                Set<ScoreRankPopComponent, MudNumericField<double?>, double?>(f => f.ValueChanged, 8.5)(page);
            }, new[] { "Cowboy Bebop", "Frieren: Beyond Journey's End", "Your Name" }),
        };
        var all = Titles();
        foreach (var (set, kept) in cases)
        {
            set(cut);
            Click("Filter");
            Assert.Equal(kept, Titles());
            Assert.Contains($"{kept.Length} results", cut.Markup);

            // Reset must clear every input, because the Filter that follows must show all rows
            // again, and any value left behind would carry over into the next case.
            Click("Reset");
            Assert.Equal(all, Titles());
            Click("Filter");
            Assert.Equal(all, Titles());
        }
    }
}
