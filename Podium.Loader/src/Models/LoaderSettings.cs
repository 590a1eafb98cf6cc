namespace Podium.Loader.Models
{
    /// <summary>
    /// The loader's settings, stored as JSON; a new instance is the defaults.
    /// </summary>
    internal sealed class LoaderSettings
    {
    }
}
