/*
 * Renders the root page: it downloads anime records from a numbered set of JSON files while a
 * progress bar tracks the count, then lays out sixteen filter components, Filter and Reset
 * buttons, a result count and a data grid. FilterPaper places each filter component inside a
 * MudPaper and hands the rendered instance to a capture callback that stores it in one of the
 * private fields. After every render, PopulateFilterComponents gathers those fields into
 * FilterComponents. Filter starts from the full AnimeList, passes it through each component in
 * that order and stores the result in AnimeFiltered for the grid and the count. Reset clears every
 * component and restores the full list.
 */
using AwcHelper.BlazorShared.Components;
using AwcHelper.BlazorShared.IComponents;
using AwcHelper.Shared.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http.Json;

namespace AwcHelper.BlazorClient.Pages
{
    [Route("/")]
    public class AnimeTable : ComponentBase
    {
        /// <summary>
        /// Added as raw markup at the start of every render. It clips Genres and Title cells to
        /// 100px with an ellipsis, hides the table container's vertical overflow and spreads the
        /// contents of grid items vertically.
        /// </summary>
        private const string TableStyle = @"<style>
    .mud-table-cell {
        padding: 4px;
    }

    td[data-label=""Genres""], td[data-label=""Title""] {
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
        max-width:100px;
    }

    .mud-table-cell > .mud-tooltip-root > .mud-typography {
        white-space: nowrap;
        overflow: hidden;
        text-overflow: ellipsis;
    }

    .mud-table-container {
        overflow-y: hidden;
    }

    .mud-tooltip-root.mud-tooltip-inline {
        display: initial;
    }

    .mud-grid-spacing-xs-3 > .mud-grid-item{
        display:grid;
        align-content: space-between;
    }
</style>";

        private const string PaperClass = "pa-1 ma-1";
        private const string PaperStyle = "max-height:fit-content";
        private const string PanelPaperClass = "flex-auto pl-1 pr-1 pa-1";

        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Full list loaded from the JSON files and replaced once, when loading finishes. While it
        /// is empty, only the progress bar renders.
        /// </summary>
        List<DomainAnime> AnimeList = new List<DomainAnime>();
        /// <summary>
        /// What the grid and the result count show. After loading and after Reset it is the same
        /// instance as AnimeList; after Filter it is whatever the last filter component returned.
        /// </summary>
        List<DomainAnime> AnimeFiltered = new List<DomainAnime>();

        /// <summary>
        /// Incremented once per downloaded file and read by the polling loop in ProgressLoading.
        /// LoadingBarMax is set to the file count before the downloads begin.
        /// </summary>
        private int LoadingBarValue { get; set; }
        private int LoadingBarMax { get; set; } = 100;
        /// <summary>
        /// Rebuilt after every render from the captured fields below, and its order is the order in
        /// which Filter applies the components.
        /// </summary>
        public List<IAnimeFilterComponent> FilterComponents { get; set; } = new List<IAnimeFilterComponent>();

        /// <summary>
        /// Each of these fields is assigned through the reference capture in FilterPaper when the
        /// grid renders, and stays null until then.
        /// </summary>
        private IAnimeFilterComponent demographics;
        private IAnimeFilterComponent explicitGenres;
        private IAnimeFilterComponent genres;
        private IAnimeFilterComponent themes;
        private IAnimeFilterComponent beganAiring;
        private IAnimeFilterComponent finishedAiring;
        private IAnimeFilterComponent airedSeason;
        private IAnimeFilterComponent beganAiringBetween;
        private IAnimeFilterComponent totalDuration;
        private IAnimeFilterComponent episodes;
        private IAnimeFilterComponent broadcast;
        private IAnimeFilterComponent enumFields;
        private IAnimeFilterComponent scoreRankPop;
        private IAnimeFilterComponent booleans;
        private IAnimeFilterComponent text;
        private IAnimeFilterComponent production;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, TableStyle);
            // The layout, and with it every filter field, renders only once at least one record
            // has been loaded; until then the progress bar is the only thing built.
            if (AnimeList.Count == 0)
            {
                builder.OpenComponent<MudProgressLinear>(1);
                builder.AddAttribute(2, "Color", Color.Primary);
                builder.AddAttribute(3, "Striped", false);
                builder.AddAttribute(4, "Size", Size.Large);
                builder.AddAttribute(5, "Value", (double)LoadingBarValue);
                builder.AddAttribute(6, "Max", (double)LoadingBarMax);
                builder.CloseComponent();
                return;
            }

            builder.OpenComponent<MudContainer>(7);
            builder.AddAttribute(8, "MaxWidth", MaxWidth.ExtraLarge);
            builder.AddAttribute(9, "Class", "pl-5 pr-5 pt-4 pb-1");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildGrid);
            builder.CloseComponent();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddAttribute(1, "Justify", Justify.SpaceEvenly);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildGridItems);
            builder.CloseComponent();
        }

        private void BuildGridItems(RenderTreeBuilder builder)
        {
            // The column widths 3, 3, 2, 2 and 2 add up to 12, so these five columns fill one row
            // of MudGrid's 12-unit layout.
            builder.AddContent(0, Column(3,
                FilterPaper<BeganAiringComponent>(2, PaperClass, PaperStyle, c => beganAiring = c),
                FilterPaper<FinishedAiringComponent>(2, PaperClass, PaperStyle, c => finishedAiring = c),
                FilterPaper<TotalDurationComponent>(2, PaperClass, PaperStyle, c => totalDuration = c)));

            builder.AddContent(1, Column(3,
                FilterPaper<BroadcastComponent>(2, PaperClass, PaperStyle, c => broadcast = c),
                FilterPaper<EpisodesComponent>(2, PaperClass, PaperStyle, c => episodes = c)));

            builder.AddContent(2, Column(2,
                FilterPaper<EnumFieldsComponent>(2, PaperClass, PaperStyle, c => enumFields = c),
                FilterPaper<BeganAiringBetweenComponent>(2, PaperClass, PaperStyle, c => beganAiringBetween = c)));

            builder.AddContent(3, Column(2,
                FilterPaper<ScoreRankPopComponent>(2, PaperClass, PaperStyle, c => scoreRankPop = c),
                FilterPaper<AiredSeasonComponent>(2, PaperClass, PaperStyle, c => airedSeason = c)));

            // ProductionComponent is the only filter given data. It uses sequence 6, the slot
            // FilterPaper leaves between opening the component and capturing it, and it receives
            // the full AnimeList rather than the filtered one.
            builder.AddContent(4, Column(2,
                FilterPaper<TextComponent>(2, PaperClass, PaperStyle, c => text = c),
                FilterPaper<ProductionComponent>(2, PaperClass, PaperStyle, c => production = c,
                    parameters => parameters.AddAttribute(6, "AnimeList", AnimeList))));

            builder.AddContent(5, Panel("AWC items",
                Item(12, FilterPaper<BooleanComponent>(1, PanelPaperClass, null, c => booleans = c))));

            // Inside this panel the item widths 2, 2, 6 and 2 also total 12, so all four filters
            // share one row.
            builder.AddContent(6, Panel("Genres, Themes and Demographics",
                Item(2, FilterPaper<GenresComponent>(1, PanelPaperClass, null, c => genres = c)),
                Item(2, FilterPaper<ExplicitGenresComponent>(1, PanelPaperClass, null, c => explicitGenres = c)),
                Item(6, FilterPaper<ThemesComponent>(1, PanelPaperClass, null, c => themes = c)),
                Item(2, FilterPaper<DemographicsComponent>(1, PanelPaperClass, null, c => demographics = c))));

            builder.OpenComponent<MudItem>(7);
            builder.AddAttribute(8, "xs", 12);
            builder.AddAttribute(9, "Class", "pb-0 mb-1 ma-0 pa-1 pl-10");
            builder.AddAttribute(10, "ChildContent", (RenderFragment)BuildActions);
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(11);
            builder.AddAttribute(12, "xs", 12);
            builder.AddAttribute(13, "Class", "pt-0 pb-0 mb-1 ma-1 pa-1");
            // The grid is bound to AnimeFiltered, so it shows new results whenever the page
            // re-renders after Filter or Reset.
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(table =>
            {
                table.OpenComponent<AnimeDataGrid>(15);
                table.AddAttribute(16, "Anime", AnimeFiltered);
                table.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildActions(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudStack>(0);
            builder.AddAttribute(1, "Row", true);
            builder.AddAttribute(2, "Class", "align-middle pa-0 flex-auto");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<MudButton>(4);
                stack.AddAttribute(5, "Variant", Variant.Filled);
                stack.AddAttribute(6, "Color", Color.Primary);
                // Because the callback is created with this component as its receiver, Blazor
                // re-renders the page after FilterAnime runs, which refreshes the grid and the
                // result count. The Reset button below works the same way.
                stack.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FilterAnime));
                stack.AddAttribute(8, "ChildContent", (RenderFragment)(label => label.AddContent(9, "Filter")));
                stack.CloseComponent();

                stack.OpenComponent<MudButton>(10);
                stack.AddAttribute(11, "Variant", Variant.Filled);
                stack.AddAttribute(12, "Color", Color.Secondary);
                stack.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetComponents));
                stack.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, "Reset")));
                stack.CloseComponent();

                stack.OpenComponent<MudElement>(16);
                stack.AddAttribute(17, "Class", "align-self-center");
                stack.AddAttribute(18, "ChildContent", (RenderFragment)(count =>
                {
                    // The count is read from AnimeFiltered on each render, so it always matches
                    // the rows passed to the grid.
                    count.AddContent(19, AnimeFiltered.Count);
                    count.AddContent(20, " results");
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps content in a MudItem whose width is xs out of 12 grid units.
        /// </summary>
        private static RenderFragment Item(int xs, RenderFragment content) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            builder.AddAttribute(2, "ChildContent", content);
            builder.CloseComponent();
        };

        /// <summary>
        /// Places each cell in its own full-width item inside one MudItem of width xs, so the cells
        /// stack vertically. The loop reuses sequence number 4 for every cell, the usual pattern
        /// for content added in a loop.
        /// </summary>
        private static RenderFragment Column(int xs, params RenderFragment[] cells) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", xs);
            builder.AddAttribute(2, "Class", "pb-0 mb-1 ma-0 pa-1");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(column =>
            {
                foreach (var cell in cells)
                {
                    column.AddContent(4, Item(12, cell));
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Builds a full-width expansion panel titled title whose body is a MudGrid holding the
        /// given items side by side. It is used for the larger checkbox-style filter groups.
        /// </summary>
        private static RenderFragment Panel(string title, params RenderFragment[] items) => builder =>
        {
            builder.OpenComponent<MudItem>(0);
            builder.AddAttribute(1, "xs", 12);
            builder.AddAttribute(2, "Class", "pt-0 pb-0 mb-1 ma-1 pa-1");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(panels =>
            {
                panels.OpenComponent<MudExpansionPanels>(4);
                panels.AddAttribute(5, "Elevation", 2);
                panels.AddAttribute(6, "ChildContent", (RenderFragment)(panel =>
                {
                    panel.OpenComponent<MudExpansionPanel>(7);
                    panel.AddAttribute(8, "Text", title);
                    panel.AddAttribute(9, "ChildContent", (RenderFragment)(grid =>
                    {
                        grid.OpenComponent<MudGrid>(10);
                        grid.AddAttribute(11, "ChildContent", (RenderFragment)(gridItems =>
                        {
                            foreach (var item in items)
                            {
                                gridItems.AddContent(12, item);
                            }
                        }));
                        grid.CloseComponent();
                    }));
                    panel.CloseComponent();
                }));
                panels.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Builds a MudPaper containing one TComponent and passes the instance to capture once it
        /// is rendered. Style is set only when it is non-null, and the panel filters pass null.
        /// Sequence numbers 5 and 7 bracket the optional parameters, so addParameters must add its
        /// attributes with sequence 6.
        /// </summary>
        private static RenderFragment FilterPaper<TComponent>(int elevation, string paperClass, string style,
            Action<IAnimeFilterComponent> capture, Action<RenderTreeBuilder> addParameters = null)
            where TComponent : IComponent, IAnimeFilterComponent => builder =>
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddAttribute(1, "Elevation", elevation);
            builder.AddAttribute(2, "Class", paperClass);
            if (style != null)
            {
                builder.AddAttribute(3, "Style", style);
            }
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<TComponent>(5);
                addParameters?.Invoke(content);
                // The constraint that TComponent implements IAnimeFilterComponent makes the cast's
                // result assignable to the capture callback's parameter.
                content.AddComponentReferenceCapture(7, value => capture((TComponent)value));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// Blazor renders once while this awaits, which shows the progress bar, and again when it
        /// completes, which shows the table.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await GetAnimeFromJsons();
            await base.OnInitializedAsync();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // This runs after every render, not only the first. While just the progress bar has
            // rendered, every captured field is still null; after a render that includes the grid,
            // the list holds the real component instances.
            PopulateFilterComponents();

            await base.OnAfterRenderAsync(firstRender);
        }

        private async Task GetAnimeFromJsons()
        {
            // config.json holds a key/value pair: Key is the file-name prefix and Value is the
            // number of files. With Key "part" and Value 3, the loop fetches
            // AnimeJsons/part1.json, part2.json and part3.json, numbering from 1.
            var fileNameAndCount = await Http.GetFromJsonAsync<KeyValuePair<string, int>>("AnimeJsons/config.json");
            var fileName = fileNameAndCount.Key;
            var fileCount = fileNameAndCount.Value;
            LoadingBarMax = fileCount;

            // This call is not awaited, so the 250 ms polling loop runs alongside the downloads
            // and pushes the re-renders that advance the progress bar.
            ProgressLoading();

            var animeList = new List<DomainAnime>();
            for (int i = 1; i <= fileCount; i++)
            {
                var animeFile = await Http.GetFromJsonAsync<List<DomainAnime>>($"AnimeJsons/{fileName}{i}.json");
                animeList.AddRange(animeFile);
                LoadingBarValue++;
            }

            // Both fields are assigned only after every file has arrived, so the layout never
            // shows a partial list. They point at the same list until the first Filter.
            AnimeList = animeList;
            AnimeFiltered = animeList;
        }

        /// <summary>
        /// The loop stops once LoadingBarValue reaches LoadingBarMax. If the file count is 0, it
        /// returns without rendering. InvokeAsync runs StateHasChanged on the renderer's
        /// dispatcher.
        /// </summary>
        private async Task ProgressLoading()
        {
            while (LoadingBarValue < LoadingBarMax)
            {
                await InvokeAsync(StateHasChanged);
                await Task.Delay(250);
            }
        }

        private void PopulateFilterComponents()
        {
            FilterComponents = new List<IAnimeFilterComponent>();
            FilterComponents.Add(demographics);
            FilterComponents.Add(explicitGenres);
            FilterComponents.Add(genres);
            FilterComponents.Add(themes);
            FilterComponents.Add(beganAiring);
            FilterComponents.Add(finishedAiring);
            FilterComponents.Add(airedSeason);
            FilterComponents.Add(beganAiringBetween);
            FilterComponents.Add(totalDuration);
            FilterComponents.Add(episodes);
            FilterComponents.Add(broadcast);
            FilterComponents.Add(enumFields);
            FilterComponents.Add(scoreRankPop);
            FilterComponents.Add(booleans);
            FilterComponents.Add(text);
            FilterComponents.Add(production);
        }

        /// <summary>
        /// Each component receives the previous component's output, so the filters are chained in
        /// FilterComponents order. Starting again from AnimeList on every click means earlier
        /// results never carry over between clicks.
        /// </summary>
        private void FilterAnime()
        {
            AnimeFiltered = AnimeList;
            foreach (var field in FilterComponents)
            {
                AnimeFiltered = field.FilterAnime(AnimeFiltered);
            }
        }

        /// <summary>
        /// Clears each component's own inputs first, then shows the full list again without running
        /// any filter.
        /// </summary>
        private void ResetComponents()
        {
            foreach (var field in FilterComponents)
            {
                field.ResetComponent();
            }

            AnimeFiltered = AnimeList;
        }
    }
}
