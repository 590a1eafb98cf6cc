/*
 * Reads a steel section designation from an object's facet at a fixed path, trimming it and
 * returning null with a warning when it is absent, not a string, or blank. A separate normalizer
 * uppercases the text and strips all whitespace. A small profile type pairs a designation with
 * four numeric values.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using brabedex.Models.CubsModel.CubsObject;

namespace brabedex.Services.Mapper.Steel
{
    public static class SteelSectionDesignationResolver
    {
        public const string SectionDesignationFacetPath = "dynamicFacets.material.value.sectionDesignation";
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        public static string TryGetDesignation(CubsObject cubsObject)
        {
            var token = cubsObject.GetFacetValue(SectionDesignationFacetPath);
            // Non-string tokens such as numbers or objects count as missing; they are not
            // converted to text.
            var parsed = token?.Type == JTokenType.String ? token.Value<string>() : null;
            if (!string.IsNullOrWhiteSpace(parsed))
            {
                return parsed.Trim();
            }

            Logger.Warn("[SteelSection] Missing section designation at {Path}. Falling back to DirectShape.", SectionDesignationFacetPath);
            return null;
        }

        public static string NormalizeDesignation(string designation)
        {
            if (string.IsNullOrWhiteSpace(designation))
            {
                // Null or blank input gives an empty string, never null.
                return string.Empty;
            }

            // Inner whitespace is removed too, unlike the trim in TryGetDesignation; for example "
            // w 10x 22 " becomes "W10X22".
            return new string(designation.Trim().ToUpperInvariant().Where(c => !char.IsWhiteSpace(c)).ToArray());
        }
    }

    /// <summary>
    /// Immutable: the constructor sets every value once and the properties are get-only.
    /// </summary>
    public sealed class SteelSectionProfile
    {
        public SteelSectionProfile(string designation, double d, double bf, double tf, double tw)
        {
            Designation = designation;
            D = d;
            Bf = bf;
            Tf = tf;
            Tw = tw;
        }

        public string Designation { get; }
        public double D { get; }
        public double Bf { get; }
        public double Tf { get; }
        public double Tw { get; }
    }
}
