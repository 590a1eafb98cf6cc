namespace Podium.Loader.Models
{
    // Nothing reads the state yet; a new instance is the empty state.
    internal sealed class LoaderState
    {
    }
}
