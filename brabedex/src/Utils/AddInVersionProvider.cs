/*
 * Builds the add-in's display version from its own assembly by trying the informational version,
 * then the assembly file's version, then the assembly version, and passing the first non-blank one
 * through Normalize, which adds a "v" prefix when one is missing.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace brabedex.Utils
{
    public static class AddInVersionProvider
    {
        public static string GetDisplayVersion()
        {
            var assembly = typeof(AddInVersionProvider).Assembly;
            var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            if (!string.IsNullOrWhiteSpace(informational))
                return Normalize(informational);

            try
            {
                // Any failure reading the file's version info is ignored, and the method falls
                // through to the assembly version.
                var fileVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
                if (!string.IsNullOrWhiteSpace(fileVersion))
                    return Normalize(fileVersion);
            }
            catch
            {
                // ignored
            }

            return Normalize(assembly.GetName().Version?.ToString() ?? "unknown");
        }

        private static string Normalize(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return "vunknown";

            var trimmed = version.Trim().Split('+')[0];
            if (Version.TryParse(trimmed, out var parsed))
            {
                if (parsed.Build < 0) return $"v{parsed.Major}.{parsed.Minor}";
                if (parsed.Revision <= 0) return $"v{parsed.Major}.{parsed.Minor}.{parsed.Build}";
                return $"v{parsed.Major}.{parsed.Minor}.{parsed.Build}.{parsed.Revision}";
            }

            return trimmed.StartsWith("v", StringComparison.OrdinalIgnoreCase) ? trimmed : $"v{trimmed}";
        }
    }
}
