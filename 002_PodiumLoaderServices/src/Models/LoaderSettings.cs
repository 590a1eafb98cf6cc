namespace Podium.Loader.Models
{
    // Nothing reads a setting yet; a new instance is the defaults.
    internal sealed class LoaderSettings
    {
    }
}
