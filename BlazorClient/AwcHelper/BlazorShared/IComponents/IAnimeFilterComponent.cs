using AwcHelper.Shared.Models;

namespace AwcHelper.BlazorShared.IComponents
{
    /// <summary>
    /// A filter on the anime table: a filter that is not set returns its input as it is.
    /// </summary>
    public interface IAnimeFilterComponent
    {
        List<DomainAnime> FilterAnime(List<DomainAnime> anime);

        void ResetComponent();
    }
}
