namespace Podium.Loader.Models
{
    /// <summary>
    /// The loader's state, stored as JSON; a new instance is the empty state.
    /// </summary>
    internal sealed class LoaderState
    {
    }
}
