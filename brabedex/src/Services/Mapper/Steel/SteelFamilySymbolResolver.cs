/*
 * Resolves or creates a native Revit beam or column type for a CUBS steel object, returning null
 * whenever a step fails so the caller can fall back to DirectShape. GetOrCreateSteelSymbol looks
 * up the catalogue profile and reuses a type whose name matches the designation. Otherwise it
 * makes sure the Podium steel family is loaded, duplicates one of its types under the designation
 * name and writes d, bf, tf and tw in millimetres. LoadFamily tries an embedded resource copied to
 * the temp folder, then disk folders, each searched in the order given by
 * GetCompatibleFamilyVersionOrder. Loading, duplicating, setting parameters and activating all
 * modify the document, and this class never opens a transaction itself.
 */
using Autodesk.Revit.DB;
using brabedex.Models.CubsModel.CubsObject;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;

namespace brabedex.Services.Mapper.Steel;

public static class SteelFamilySymbolResolver
{
    /// <summary>
    /// The file names locate the embedded resource or the disk file, while the family names are
    /// matched, ignoring case, against families and types already in the document.
    /// </summary>
    private const string SteelBeamFamilyFileName = "Podium_SteelBeam.rfa";
    private const string SteelColumnFamilyFileName = "Podium_SteelColumn.rfa";
    private const string SteelBeamFamilyName = "Podium_SteelBeam";
    private const string SteelColumnFamilyName = "Podium_SteelColumn";

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Returns null when the object has no designation, the designation is not in the catalogue,
    /// the product type is neither beam nor column, the family cannot be loaded, or a type cannot
    /// be duplicated or fully parameterised.
    /// </summary>
    public static FamilySymbol GetOrCreateSteelSymbol(
        Document doc,
        CubsObject cubsObject,
        string productType)
    {
        var designation = SteelSectionDesignationResolver.TryGetDesignation(cubsObject);
        if (string.IsNullOrWhiteSpace(designation))
        {
            return null;
        }

        // A successful lookup that still yields a null profile is handled the same way as a miss.
        if (!SteelSectionCatalog.TryGetProfile(designation, productType, out var profile) || profile == null)
        {
            Logger
                .WithProperty("sectionDesignation", designation)
                .WithProperty("productType", productType)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Section designation was not found in SteelProfiles catalogue. Falling back to DirectShape.");
            return null;
        }

        // If a product type counted as both beam and column, the beam family and the structural
        // framing category win, because each choice below tests isBeam first.
        var isBeam = SteelSectionCatalog.IsSteelBeamProduct(productType);
        var isColumn = SteelSectionCatalog.IsSteelColumnProduct(productType);
        if (!isBeam && !isColumn)
        {
            Logger
                .WithProperty("productType", productType)
                .WithProperty("sectionDesignation", designation)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Unsupported steel product type. Falling back to DirectShape.");
            return null;
        }

        var familyName = isBeam ? SteelBeamFamilyName : SteelColumnFamilyName;
        var familyFileName = isBeam ? SteelBeamFamilyFileName : SteelColumnFamilyFileName;
        var category = isBeam
            ? BuiltInCategory.OST_StructuralFraming
            : BuiltInCategory.OST_StructuralColumns;

        // Reuse compares the catalogue designation with each type name after both pass through the
        // same normalisation, ignoring case, so a type created on an earlier call is found again
        // rather than duplicated.
        var existingSymbol = FindSymbol(doc, familyName, category, profile.Designation);
        if (existingSymbol != null)
        {
            EnsureSymbolActive(doc, existingSymbol);
            return existingSymbol;
        }

        // A false result from LoadFamily does not by itself mean the family is absent, so the
        // document is checked again, and null is returned only if the family is still missing.
        if (!DoesFamilyExist(doc, familyName))
        {
            if (!LoadFamily(doc, familyFileName))
            {
                if (!DoesFamilyExist(doc, familyName))
                {
                    Logger
                        .WithProperty("familyFileName", familyFileName)
                        .WithProperty("sectionDesignation", designation)
                        .WithProperty("cubsObjectId", cubsObject.Id)
                        .Warn("[SteelSection] Steel family could not be loaded. Falling back to DirectShape.");
                    return null;
                }
            }
        }

        // Any existing type of the family serves as the template; which one comes first depends on
        // collector order, and its dimensions are overwritten below anyway.
        var templateSymbol = GetFamilySymbols(doc, familyName, category).FirstOrDefault();
        if (templateSymbol == null)
        {
            Logger
                .WithProperty("familyName", familyName)
                .WithProperty("sectionDesignation", designation)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Steel family loaded but no FamilySymbol was found. Falling back to DirectShape.");
            return null;
        }

        FamilySymbol duplicated = null;
        try
        {
            // Revit dynamic family types are size-suffixed, so duplicate the loaded
            // family type and name the native type as the CUBS section designation.
            duplicated = templateSymbol.Duplicate(profile.Designation) as FamilySymbol;
        }
        catch (Exception ex)
        {
            Logger
                .WithProperty("familyName", familyName)
                .WithProperty("sectionDesignation", designation)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn(ex, "[SteelSection] Failed to duplicate steel family type. Falling back to DirectShape.");
            return null;
        }

        if (duplicated == null)
        {
            Logger
                .WithProperty("familyName", familyName)
                .WithProperty("sectionDesignation", designation)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Duplicate returned null steel FamilySymbol. Falling back to DirectShape.");
            return null;
        }

        // A type is returned only when all four dimensions were written from the catalogue
        // profile.
        if (!SetProfileParameters(duplicated, profile, cubsObject))
        {
            return null;
        }

        EnsureSymbolActive(doc, duplicated);
        return duplicated;
    }

    /// <summary>
    /// Uses non-short-circuiting &amp;= so all four writes are attempted and each failure is logged
    /// separately; for example, a missing tw still lets d, bf and tf be set but makes the result
    /// false.
    /// </summary>
    private static bool SetProfileParameters(FamilySymbol symbol, SteelSectionProfile profile, CubsObject cubsObject)
    {
        var resolved = true;

        resolved &= SetMillimetreLengthParameter(symbol, "d", profile.D, cubsObject);
        resolved &= SetMillimetreLengthParameter(symbol, "bf", profile.Bf, cubsObject);
        resolved &= SetMillimetreLengthParameter(symbol, "tf", profile.Tf, cubsObject);
        resolved &= SetMillimetreLengthParameter(symbol, "tw", profile.Tw, cubsObject);

        return resolved;
    }

    /// <summary>
    /// A parameter that is absent, read-only or not stored as a double is logged and reported as
    /// false without being written.
    /// </summary>
    private static bool SetMillimetreLengthParameter(
        FamilySymbol symbol,
        string parameterName,
        double valueMm,
        CubsObject cubsObject)
    {
        var parameter = symbol.LookupParameter(parameterName);
        if (parameter == null || parameter.IsReadOnly)
        {
            Logger
                .WithProperty("familyName", symbol.FamilyName)
                .WithProperty("typeName", symbol.Name)
                .WithProperty("parameter", parameterName)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Required steel type parameter was not found or is read-only. Falling back to DirectShape.");
            return false;
        }

        if (parameter.StorageType != StorageType.Double)
        {
            Logger
                .WithProperty("familyName", symbol.FamilyName)
                .WithProperty("typeName", symbol.Name)
                .WithProperty("parameter", parameterName)
                .WithProperty("storageType", parameter.StorageType)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Required steel type parameter is not a numeric length parameter. Falling back to DirectShape.");
            return false;
        }

        // Revit stores lengths internally in feet, so 300 mm, for example, becomes 300 / 304.8 ≈
        // 0.984 before Set.
        var valueInternal = UnitUtils.ConvertToInternalUnits(valueMm, UnitTypeId.Millimeters);
        parameter.Set(valueInternal);
        return true;
    }

    /// <summary>
    /// Returns the first matching type, or null, searching only the given family name and category.
    /// </summary>
    private static FamilySymbol FindSymbol(
        Document doc,
        string familyName,
        BuiltInCategory category,
        string designation)
    {
        var normalizedDesignation = SteelSectionDesignationResolver.NormalizeDesignation(designation);

        return GetFamilySymbols(doc, familyName, category)
            .FirstOrDefault(symbol => string.Equals(
                SteelSectionDesignationResolver.NormalizeDesignation(symbol.Name),
                normalizedDesignation,
                StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The query is lazy, so each enumeration reads the document again; the collector filters by
    /// category and the Where clause filters by family name, ignoring case.
    /// </summary>
    private static IEnumerable<FamilySymbol> GetFamilySymbols(
        Document doc,
        string familyName,
        BuiltInCategory category)
    {
        return new FilteredElementCollector(doc)
            .OfClass(typeof(FamilySymbol))
            .OfCategory(category)
            .Cast<FamilySymbol>()
            .Where(symbol => string.Equals(symbol.FamilyName, familyName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Matches loaded Family elements by name only, ignoring category and case, so a family loaded
    /// on an earlier call also counts.
    /// </summary>
    private static bool DoesFamilyExist(Document doc, string familyName)
    {
        return new FilteredElementCollector(doc)
            .OfClass(typeof(Family))
            .Cast<Family>()
            .Any(family => string.Equals(family.Name, familyName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Only an inactive type triggers Activate and a regeneration, so repeated calls on an active
    /// type do no work.
    /// </summary>
    internal static void EnsureSymbolActive(Document doc, FamilySymbol symbol)
    {
        if (!symbol.IsActive)
        {
            symbol.Activate();
            doc.Regenerate();
        }
    }

    /// <summary>
    /// Returns true only when Revit reports a successful load; an exception on the embedded path is
    /// logged and the disk path is tried next, while a failure on the disk path is logged and gives
    /// false.
    /// </summary>
    internal static bool LoadFamily(Document doc, string familyFileName)
    {
        // Prefer embedded family so a fresh install can load Podium steel families
        // without depending on disk files inside Autodesk\Revit\Addins.
        var embeddedPath = TryExtractEmbeddedFamilyToTempPath(familyFileName);
        if (!string.IsNullOrWhiteSpace(embeddedPath) && File.Exists(embeddedPath))
        {
            try
            {
                return doc.LoadFamily(embeddedPath);
            }
            catch (Exception ex)
            {
                Logger
                    .WithProperty("RevitFamilyPath", embeddedPath)
                    .Warn(ex, "[SteelSection] Loading embedded steel family failed.");
            }
        }

        var diskPath = ResolveDiskFamilyPath(familyFileName);
        if (string.IsNullOrWhiteSpace(diskPath) || !File.Exists(diskPath))
        {
            Logger
                .WithProperty("RevitFamily", familyFileName)
                .WithProperty("RevitVersion", Constants.REVIT_VERSION)
                .Warn("[SteelSection] Steel family was not found as embedded resource or disk resource.");
            return false;
        }

        try
        {
            return doc.LoadFamily(diskPath);
        }
        catch (Exception ex)
        {
            Logger
                .WithProperty("RevitFamilyPath", diskPath)
                .Warn(ex, "[SteelSection] Loading disk steel family failed.");
            return false;
        }
    }

    /// <summary>
    /// Copies the matching manifest resource into a per-version temp folder, overwriting any file
    /// left there by an earlier call, and returns that path, or null when no resource matches. The
    /// using declarations close both streams when the method returns, so the file is complete
    /// before the caller passes it to Revit.
    /// </summary>
    private static string TryExtractEmbeddedFamilyToTempPath(string familyFileName)
    {
        var assembly = Assembly.GetExecutingAssembly();
        var resourceName = FindEmbeddedFamilyResourceName(assembly, familyFileName);
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            return null;
        }

        // A null version adds an empty last segment, which Path.Combine skips, so the file lands
        // directly under Temp\Podium\RevitFamilies.
        var tempDir = Path.Combine(
            Path.GetTempPath(),
            "Podium",
            "RevitFamilies",
            Constants.REVIT_VERSION ?? string.Empty);

        Directory.CreateDirectory(tempDir);

        var tempPath = Path.Combine(tempDir, familyFileName);
        using var resourceStream = assembly.GetManifestResourceStream(resourceName);
        if (resourceStream == null)
        {
            return null;
        }

        using var outputStream = File.Create(tempPath);
        resourceStream.CopyTo(outputStream);

        return tempPath;
    }

    /// <summary>
    /// Resource names use dots as separators, so a resource fits a version when its name contains
    /// "." + version + "." and ends with "." + file name, for example ".2025." and
    /// ".Podium_SteelBeam.rfa". Versions are tried in GetCompatibleFamilyVersionOrder order, and a
    /// match for a version other than the running one is logged at Info. If no version matches, any
    /// resource ending with the file name is taken.
    /// </summary>
    private static string FindEmbeddedFamilyResourceName(Assembly assembly, string familyFileName)
    {
        var resourceNames = assembly.GetManifestResourceNames();
        foreach (var familyVersion in GetCompatibleFamilyVersionOrder(Constants.REVIT_VERSION))
        {
            var versionToken = "." + familyVersion + ".";
            var resourceName = resourceNames.FirstOrDefault(name =>
                name.IndexOf(versionToken, StringComparison.OrdinalIgnoreCase) >= 0
                && name.EndsWith("." + familyFileName, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(resourceName))
            {
                if (!string.Equals(familyVersion, Constants.REVIT_VERSION, StringComparison.OrdinalIgnoreCase))
                {
                    Logger
                        .WithProperty("RevitVersion", Constants.REVIT_VERSION)
                        .WithProperty("FallbackFamilyVersion", familyVersion)
                        .WithProperty("RevitFamily", familyFileName)
                        .Info("[SteelSection] Using compatible fallback embedded family resource.");
                }

                return resourceName;
            }
        }

        return resourceNames.FirstOrDefault(name =>
            name.EndsWith("." + familyFileName, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Builds two candidate paths per version, with the add-in's own Resources folder ahead of the
    /// roaming Addins folder, and returns the first that exists, or null. An empty version constant
    /// is treated as 2025 both for the Addins folder and for the search order, so that order
    /// becomes assembly\2025, Addins\2025\…\2025, assembly\2026, then Addins\2025\…\2026.
    /// </summary>
    private static string ResolveDiskFamilyPath(string familyFileName)
    {
        var revitVersion = string.IsNullOrWhiteSpace(Constants.REVIT_VERSION)
            ? "2025"
            : Constants.REVIT_VERSION.Trim();

        var roamingAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        var assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

        var candidatePaths = new List<string>();
        foreach (var familyVersion in GetCompatibleFamilyVersionOrder(revitVersion))
        {
            if (!string.IsNullOrWhiteSpace(assemblyFolder))
            {
                candidatePaths.Add(Path.Combine(assemblyFolder, "Resources", "RevitFamilies", familyVersion, familyFileName));
            }

            candidatePaths.Add(Path.Combine(
                roamingAppData,
                "Autodesk",
                "Revit",
                "Addins",
                revitVersion,
                "Podium",
                "Resources",
                "RevitFamilies",
                familyVersion,
                familyFileName));
        }

        // Distinct removes repeated paths, ignoring case, while keeping the order built above, so
        // FirstOrDefault(File.Exists) returns the highest-priority file that exists.
        return candidatePaths
            .Where(path => !string.IsNullOrWhiteSpace(path))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault(File.Exists);
    }

    /// <summary>
    /// Yields the given version first, then 2026 and 2025 unless either equals it: "2025" gives
    /// 2025, 2026; "2024" gives 2024, 2026, 2025; an empty value gives 2026, 2025.
    /// </summary>
    private static IEnumerable<string> GetCompatibleFamilyVersionOrder(string revitVersion)
    {
        if (!string.IsNullOrWhiteSpace(revitVersion))
        {
            yield return revitVersion.Trim();
        }

        // Current native steel family is compatible enough for 2026 smoke testing.
        // The installed/runtime Revit version remains the selection source.
        foreach (var fallbackVersion in new[] { "2026", "2025" })
        {
            if (!string.Equals(fallbackVersion, revitVersion, StringComparison.OrdinalIgnoreCase))
            {
                yield return fallbackVersion;
            }
        }
    }
}
