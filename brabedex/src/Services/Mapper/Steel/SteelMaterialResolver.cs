/*
 * Picks a steel grade for a CUBS object and assigns a Revit material named after that grade as its
 * Structural Material, coloured from the object's primary geometry style. The grade comes from the
 * first material facet that normalises to S300, S355, S400 or S460, with HISTAR 355 and 460 mapped
 * to S355 and S460. Failing that it comes from the product variant facet, and
 * ApplyStructuralMaterial otherwise uses S355. GetOrCreateMaterial keeps one material per grade
 * name and rewrites its colour, transparency and solid cut pattern on every call, so all elements
 * that share a grade show the style applied last.
 */
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using brabedex.Models.CubsModel.CubsObject;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;

namespace brabedex.Services.Mapper.Steel;

public static class SteelMaterialResolver
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Default colour used when the object's style carries no usable RGB values.
    /// </summary>
    private static readonly Color FallbackPodiumSteelBlue = new(0, 92, 230);

    /// <summary>
    /// Paths are tried in this order, and the first value that normalises to a known grade wins.
    /// </summary>
    private static readonly string[] GradeFacetPaths =
    {
        "dynamicFacets.material.value.grade",
        "dynamicFacets.material.value.steelGrade",
        "dynamicFacets.material.value.materialGrade",
        "dynamicFacets.material.value.gradeName"
    };

    public static string ResolveSteelGrade(CubsObject cubsObject)
    {
        foreach (var path in GradeFacetPaths)
        {
            var token = cubsObject.GetFacetValue(path);
            // A JSON null token is treated as missing rather than converted, and an absent facet
            // also gives null through the null-conditional chain.
            var raw = token?.Type == JTokenType.Null ? null : token?.Value<string>();
            var normalized = NormalizeSteelGrade(raw);
            if (!string.IsNullOrWhiteSpace(normalized))
            {
                return normalized;
            }
        }

        var productVariant = cubsObject.GetFacetValue("dynamicFacets.productVariantID");
        var productVariantRaw = productVariant?.Type == JTokenType.Null
            ? null
            : productVariant?.Value<string>();

        // The variant ID counts only if it contains a recognisable grade such as S355; otherwise
        // null is returned and the caller applies its own default.
        return NormalizeSteelGrade(productVariantRaw);
    }

    /// <summary>
    /// Podium CUBS steel grade is the authoritative Revit Structural Material.
    /// </summary>
    public static void ApplyStructuralMaterial(Document doc, Element element, CubsObject cubsObject)
    {
        const string fallbackGrade = "S355";

        // A missing style colour falls back to the default blue, and a missing opacity falls back
        // to fully opaque (1.0).
        var grade = ResolveSteelGrade(cubsObject) ?? fallbackGrade;
        var podiumColor = ResolvePodiumStyleColor(cubsObject) ?? FallbackPodiumSteelBlue;
        var podiumOpacity = ResolvePodiumStyleOpacity(cubsObject);
        var material = GetOrCreateMaterial(doc, grade, podiumColor, podiumOpacity ?? 1.0);
        if (material == null)
        {
            Logger
                .WithProperty("steelGrade", grade)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Steel material could not be resolved/created. Structural Material was not set.");
            return;
        }

        // The instance parameter is tried first; only when it is missing, read-only or of an
        // unsupported type is the family type written, which affects every instance of that type.
        var didSet = TrySetMaterialParameter(element, material.Id, grade);
        if (!didSet && element is FamilyInstance fi && fi.Symbol != null)
        {
            didSet = TrySetMaterialParameter(fi.Symbol, material.Id, grade);
        }

        if (!didSet)
        {
            Logger
                .WithProperty("steelGrade", grade)
                .WithProperty("cubsObjectId", cubsObject.Id)
                .Warn("[SteelSection] Structural Material parameter was not found or is read-only on steel instance/type.");
        }

        Logger
            .WithProperty("steelGrade", grade)
            .WithProperty("cubsObjectId", cubsObject.Id)
            .WithProperty("material", material.Name)
            .WithProperty("rgb", $"{podiumColor.Red},{podiumColor.Green},{podiumColor.Blue}")
            .Info("[SteelSection] Native steel material colour applied from Podium element style.");
    }

    /// <summary>
    /// Looks the parameter up by its display name, then by the built-in parameter. An ElementId
    /// parameter receives the material, a string parameter receives the grade text, and any other
    /// storage type is logged and returns false.
    /// </summary>
    private static bool TrySetMaterialParameter(Element element, ElementId materialId, string grade)
    {
        if (element == null)
        {
            return false;
        }

        var parameter = element.LookupParameter("Structural Material")
            ?? element.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM);

        if (parameter == null || parameter.IsReadOnly)
        {
            return false;
        }

        if (parameter.StorageType == StorageType.ElementId)
        {
            parameter.Set(materialId);
            return true;
        }

        if (parameter.StorageType == StorageType.String)
        {
            parameter.Set(grade);
            return true;
        }

        Logger
            .WithProperty("steelGrade", grade)
            .WithProperty("storageType", parameter.StorageType)
            .Warn("[SteelSection] Structural Material parameter has unsupported storage type.");

        return false;
    }

    /// <summary>
    /// Backwards-compatible creation path: uses Podium steel-blue when no live
    /// element colour is available (tests / early calls).
    /// </summary>
    public static Material GetOrCreateMaterial(Document doc, string grade)
        => GetOrCreateMaterial(doc, grade, FallbackPodiumSteelBlue, 1.0);

    /// <summary>
    /// Resolves or creates a grade material, then pins Graphics colour and transparency
    /// (+ solid foreground hatch on the native cut material) to match the
    /// CUBS <c>geometry.primary.style</c> RGB carried by hybrid steel DirectShapes.
    /// </summary>
    public static Material GetOrCreateMaterial(Document doc, string grade, Color color, double opacity)
    {
        // Materials are named by the normalised grade, so "S 355" and "HISTAR 355" share a single
        // material named S355, and unrecognised grades fall back to S355.
        var materialName = NormalizeSteelGrade(grade) ?? "S355";

        var existing = new FilteredElementCollector(doc)
            .OfClass(typeof(Material))
            .Cast<Material>()
            .FirstOrDefault(m => string.Equals(m.Name, materialName, StringComparison.OrdinalIgnoreCase));

        if (existing != null)
        {
            EnsureMaterialGraphics(existing, materialName, color, opacity);
            return existing;
        }

        var materialId = Material.Create(doc, materialName);
        var material = doc.GetElement(materialId) as Material;
        if (material != null)
        {
            EnsureMaterialGraphics(material, materialName, color, opacity);
        }

        return material;
    }

    private static void EnsureMaterialGraphics(Material material, string grade, Color color, double opacity)
    {
        if (material == null)
        {
            return;
        }

        try
        {
            material.Color = color ?? FallbackPodiumSteelBlue;
            // Opacity is clamped to 0..1 and inverted into a percentage, so opacity 0.75 gives
            // transparency 25 and opacity 1.0 gives 0.
            material.Transparency = (int)Math.Clamp(100.0 * (1.0 - Math.Clamp(opacity, 0.0, 1.0)), 0.0, 100.0);

            var doc = material.Document;
            // The first solid fill pattern in the document is used as the cut foreground; if none
            // exists, only colour and transparency change. Any exception in this block is logged
            // and swallowed, so the material is still returned.
            FillPatternElement solid = doc == null
                ? null
                : new FilteredElementCollector(doc)
                    .OfClass(typeof(FillPatternElement))
                    .Cast<FillPatternElement>()
                    .FirstOrDefault(fp => fp.GetFillPattern()?.IsSolidFill == true);

            if (solid != null)
            {
                material.CutForegroundPatternId = solid.Id;
                material.CutForegroundPatternColor = color;
            }
        }
        catch (Exception ex)
        {
            Logger.WithProperty("steelGrade", grade).Warn(ex, "[SteelSection] Failed to update steel material graphics from Podium style.");
        }
    }

    /// <summary>
    /// Needs at least three components, ignores any beyond three, and returns null on a missing
    /// style or any exception, which lets the caller use the default blue.
    /// </summary>
    private static Color ResolvePodiumStyleColor(CubsObject cubsObject)
    {
        try
        {
            if (cubsObject?.Geometry?.Primary?.Style is brabedex.Models.CubsModel.CubsObject.Geometry.Style style
                && style.Value?.Color != null
                && style.Value.Color.Count >= 3)
            {
                return new Color(
                    ToByteColor(style.Value.Color[0]),
                    ToByteColor(style.Value.Color[1]),
                    ToByteColor(style.Value.Color[2]));
            }
        }
        catch
        {
            // fall through to default
        }

        return null;
    }

    /// <summary>
    /// An opacity at or below 0.0001 counts as unset and returns null, which callers treat as
    /// opaque, so a style opacity of 0 does not make the material invisible.
    /// </summary>
    private static double? ResolvePodiumStyleOpacity(CubsObject cubsObject)
    {
        try
        {
            if (cubsObject?.Geometry?.Primary?.Style is brabedex.Models.CubsModel.CubsObject.Geometry.Style style
                && style.Value != null
                && style.Value.Opacity > 0.0001)
            {
                return Math.Clamp(style.Value.Opacity, 0.0, 1.0);
            }
        }
        catch
        {
            // default below
        }

        return null;
    }

    /// <summary>
    /// Values above 1.0 are read on a 0..255 scale and values up to 1.0 as fractions: 200 stays
    /// 200, 0.5 gives 128, and 1.0 gives 255.
    /// </summary>
    private static byte ToByteColor(double value)
    {
        if (value > 1.0)
        {
            return (byte)Math.Clamp((int)Math.Round(value), 0, 255);
        }

        return (byte)Math.Clamp((int)Math.Round(value * 255.0), 0, 255);
    }

    /// <summary>
    /// Trims, upper-cases and removes spaces before matching, so "s 355 j2" becomes "S355J2" and
    /// yields S355. HISTAR grades are checked before the pattern, and grades outside the four
    /// matched values, such as S275, return null.
    /// </summary>
    public static string NormalizeSteelGrade(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var normalized = value.Trim().ToUpperInvariant().Replace(" ", string.Empty);

        if (normalized.Contains("HISTAR355")) return "S355";
        if (normalized.Contains("HISTAR460")) return "S460";

        var match = System.Text.RegularExpressions.Regex.Match(
            normalized,
            @"S(300|355|400|460)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        if (match.Success)
        {
            return "S" + match.Groups[1].Value;
        }

        return null;
    }
}
