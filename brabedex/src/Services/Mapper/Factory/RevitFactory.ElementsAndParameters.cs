/*
 * Turns CUBS objects into Revit content: it picks a category, builds DirectShape geometry with
 * materials and colour overrides, and writes mapped values into project parameters. MapCategory
 * chooses a category from fixed spatial rules, MappingConfig and CategoryMap.
 * CreateElementByDirectShape checks that category and builds geometry through CreateRevitGeometry,
 * which handles the placement plane, world transform, material and extrusion flip policy; the
 * shape is then styled through TryApplyStyleOverride and ApplySolidFillOverride. MapParameters
 * fills existing parameters and creates missing ones through CreateProjectParameter and
 * ToCategorySet. All members share RvtDocument, Logger and the MappingConfig, CategoryMap and
 * MaterialMap lookups.
 */
using Autodesk.Revit.DB;
using brabedex.Dtos;
using brabedex.Models.Mapper;
using System;
using System.Collections.Generic;
using System.Linq;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Utils;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using NLog;
using Binding = Autodesk.Revit.DB.Binding;
using Document = Autodesk.Revit.DB.Document;
using Parameter = Autodesk.Revit.DB.Parameter;
using CubsGeometry = brabedex.Models.CubsModel.CubsObject.Geometry;
using Plane3d = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Plane3d;

namespace brabedex.Services.Mapper.Factory
{
    public partial class RevitFactory
    {
        /// <summary>
        /// Creates the site-level boundary slab (RED) using only the *actual* outer-most footprint
        /// (PlanningEnvelope.geometry.primary.extrusion2d.profile.outerLoop).
        /// This does NOT add any cover/overhang inflation anywhere.
        /// </summary>
        private Element CreateSiteBoundaryFromPlanningEnvelope(CubsObject envelope)
        {
            // The display name falls back from Name to Type to a fixed label, so the log lines and
            // the DirectShape name are never null.
            var envName = envelope.Name ?? envelope.Type ?? "Planning Envelope";
            // Only an Extrusion2d primary geometry carries the outer loop read below; any other
            // shape, or no geometry at all, yields null with a warning and no element.
            if (envelope.Geometry?.Primary == null || envelope.Geometry.Primary.Type != CubsGeometry.GeometryType.Extrusion2d)
            {
                Logger.Warn($"❌ Planning envelope geometry not Extrusion2d: {envName}");
                return null;
            }

            // The as-cast leaves ext null if Value is not an Extrusion2d, and the null-conditional
            // chain then makes outer null, which the check below treats like a missing loop.
            var ext = envelope.Geometry.Primary.Value as CubsGeometry.Extrusion2d;
            var outer = ext?.Profile?.OuterLoop;
            // Fewer than three points cannot enclose an area, so a missing or short loop is
            // rejected before any Revit object is built.
            if (outer == null || outer.Count < 3)
            {
                Logger.Warn($"❌ Planning envelope outerLoop missing: {envName}");
                return null;
            }

            // Walk the parent chain once and apply the accumulated world transform to every outline point.
            var worldTransform = FindWorldTransform(envelope.Id);
            // A fresh Transform is built from the world position and rotation and passed by ref to
            // every ApplyChainTransform call, so the object returned by FindWorldTransform is
            // never itself handed out.
            var txCopy = new CubsGeometry.Primitives.Transform(worldTransform.Position, worldTransform.Rotation);

            var loop = new CurveLoop();
            // Edges join consecutive points only, and the closing edge is handled after the loop.
            // Example: four corners listed without repeating the first give three edges here plus
            // one closing edge, while five points whose last equals the first give four edges here
            // and no closing edge.
            for (int i = 0; i < outer.Count - 1; i++)
            {
                var p0 = ApplyChainTransform(outer[i].X, outer[i].Y, outer[i].Z, ref txCopy);
                var p1 = ApplyChainTransform(outer[i + 1].X, outer[i + 1].Y, outer[i + 1].Z, ref txCopy);
                if (p0.DistanceTo(p1) < 0.0001) continue; // skip collapsed consecutive duplicates
                loop.Append(Line.CreateBound(p0, p1));
            }
            // close explicitly
            var first = ApplyChainTransform(outer[0].X, outer[0].Y, outer[0].Z, ref txCopy);
            var last = ApplyChainTransform(outer[outer.Count - 1].X, outer[outer.Count - 1].Y, outer[outer.Count - 1].Z, ref txCopy);
            // The closing edge is added only when the last point lies more than 0.0001 from the
            // first, which avoids a zero-length line when the outline already ends on its start
            // point.
            if (first.DistanceTo(last) > 0.0001)
                loop.Append(Line.CreateBound(last, first));

            // Skipped duplicates can leave too few edges for a closed region, and two or fewer
            // curves cannot form an extrusion profile.
            if (loop.NumberOfCurves() < 3)
            {
                Logger.Warn($"❌ Planning envelope loop collapsed: {envName}");
                return null;
            }

            // The slab is a 0.001 m sheet converted to Revit internal units (feet), extruded
            // upward along +Z from the outline's own elevation.
            var height = UnitUtils.ConvertToInternalUnits(0.001, UnitTypeId.Meters);
            var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop> { loop }, XYZ.BasisZ, height);
            // A null solid from the extrusion ends the method without creating any element.
            if (solid == null) return null;

            // The boundary is stored as a Generic Models DirectShape, named after the envelope.
            var cat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
            var ds = DirectShape.CreateElement(RvtDocument, cat.Id);
            ds.Name = envName;
            ds.SetShape(new List<GeometryObject> { solid });

            // The colour and the 0.25 opacity here are fixed; the envelope's own style is not read
            // in this method.
            var styleValue = new CubsGeometry.StyleValue
            {
                Color = new List<double> { 0.86, 0.80, 0.67 }, // light sandy tan (default)
                Opacity = 0.25
            };
            // With opacity 0.25 the override gets 75% surface transparency, and after each value
            // is multiplied by 255 and truncated the colour channels are 219, 204 and 170.
            ApplySolidFillOverride(ds, styleValue);

            Logger.Info($"✅ Planning envelope slab created: {envName} | pts={outer.Count}");
            return ds;
        }

        /// <summary>
        /// Site boundary style: keep RED if no style is present (or opacity-only),
        /// otherwise use TOP-LEVEL color + opacity.
        /// </summary>
        private static CubsGeometry.StyleValue GetSiteBoundaryStyle(CubsObject envelope)
        {
            // Default RED (keeps "shape kept as red" when style missing)
            var fallback = new CubsGeometry.StyleValue
            {
                Color = new List<double> { 1.0, 0.0, 0.996 }, // red
                Opacity = 0.20
            };

            // Any exception while reading the style is swallowed, so the method always returns a
            // usable style.
            try
            {
                // The as-cast treats a Style of any other type as absent.
                var st = envelope?.Geometry?.Primary?.Style as CubsGeometry.Style;
                var sv = st?.Value;

                // A colour needs at least three channels, and the provided list is reused as is.
                // Example: colour [0, 0.5, 1] with opacity 0 keeps that colour and takes the
                // fallback opacity 0.20, because only values above 0.001 count as set.
                if (sv?.Color != null && sv.Color.Count >= 3)
                {
                    // Keep color; accept provided opacity if > 0
                    var op = (sv.Opacity > 0.001) ? sv.Opacity : fallback.Opacity;
                    return new CubsGeometry.StyleValue { Color = sv.Color, Opacity = op };
                }

                // If style only provides opacity (no color), keep RED and apply that opacity.
                if (sv != null && sv.Opacity > 0.001)
                    return new CubsGeometry.StyleValue { Color = fallback.Color, Opacity = sv.Opacity };
            }
            catch
            {
                // ignore and return fallback
            }

            // This point is reached with no style, with a style that has neither a usable colour
            // nor an opacity above 0.001, or after an exception.
            return fallback;
        }

        /// <summary>
        /// Exact, case-sensitive match against three zone type names; any other value, including
        /// null, is rejected.
        /// </summary>
        private static bool IsWantedSiteZoneType(string zoneType) =>
            zoneType == "buildZone" || zoneType == "noBuildZone" || zoneType == "landscapingArea";

        /// <summary>
        /// Apply solid fill override using color; transparency is derived from style.Opacity (0..1).
        /// </summary>
        private void ApplySolidFillOverride(Element e, CubsGeometry.StyleValue styleValue)
        {
            try
            {
                // Only surface transparency and the surface foreground pattern and colour are set
                // on this new OverrideGraphicSettings.
                var ogs = new OverrideGraphicSettings();

                // Opacity → Revit Transparency (0..100)
                int transparencyPercent = (int)(100.0 * (1.0 - styleValue.Opacity));
                // Opacity outside 0..1 would give a percentage outside Revit's range, so the value
                // is clamped. Example: opacity 0.25 gives 75, while opacity 1.5 gives -50, which
                // is raised to 0.
                transparencyPercent = Math.Clamp(transparencyPercent, 0, 100);
                ogs.SetSurfaceTransparency(transparencyPercent);

                // Without a fill pattern named "<Solid fill>" only transparency is applied and no
                // colour is set.
                var solidPattern = RvtDocument.GetFillPattern("<Solid fill>");
                if (solidPattern != null)
                {
                    ogs.SetSurfaceForegroundPatternId(solidPattern.Id);

                    // Indexes 0 to 2 are read, so the colour list must hold at least three values;
                    // TryApplyStyleOverride checks this before calling. Each 0..1 channel is
                    // scaled by 255 and truncated by the byte cast, so 0.5 becomes 127.
                    var c = new Color(
                        (byte)(styleValue.Color[0] * 255),
                        (byte)(styleValue.Color[1] * 255),
                        (byte)(styleValue.Color[2] * 255)
                    );
                    ogs.SetSurfaceForegroundPatternColor(c);
                }

                // The override is set in the active view only; other views keep their own graphics
                // for the element.
                RvtDocument.ActiveView.SetElementOverrides(e.Id, ogs);
            }
            catch (Exception ex)
            {
                // Any failure is logged as a warning and not rethrown, so styling never stops
                // element creation.
                Logger.Warn(ex, "ApplySolidFillOverride failed");
            }
        }


        /// <summary>
        /// Writes two text instance parameters, the object's Id and its zone type, onto a site
        /// element, bound to the element's own category in the shared-parameter group "Podium".
        /// </summary>
        private void CreateSiteElementParameters(Element element, CubsObject cubsObject, string zoneType)
        {
            try
            {
                var cat = element.Category;
                CreateProjectParameter("Podium ID", "Podium", SpecTypeId.String.Text, GroupTypeId.Data, true, new List<Category> { cat });
                // The null-conditional skips Set when the lookup finds no parameter, for example
                // when the category was dropped by ToCategorySet.
                element.LookupParameter("Podium ID")?.Set(cubsObject.Id.ToString());

                CreateProjectParameter("Zone Type", "Podium", SpecTypeId.String.Text, GroupTypeId.Data, true, new List<Category> { cat });
                // A null zoneType falls back to the object's Type.
                element.LookupParameter("Zone Type")?.Set(zoneType ?? cubsObject.Type);
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; the element itself stays in place.
                Logger.Warn(ex, "CreateSiteElementParameters failed");
            }
        }

        /// <summary>
        /// Direct mapping of CUBS properties to Revit parameters using MappingConfig.
        /// </summary>
        public void MapParameters(Element rvtElement, CubsObject cubsObject, Category category)
        {

            // Apply direct facet mapping
            if (!MappingConfig.ContainsKey((cubsObject.Type, cubsObject.Nature))) return;
            // MappingConfig is keyed by the (Type, Nature) pair, and objects without an entry get
            // no parameters at all, as returned above.
            var config = MappingConfig[(cubsObject.Type, cubsObject.Nature)];

            foreach (var prop in config.Properties)
            {
                var from = prop.FromProperty;
                var to = prop.ToProperty;

                // With OverrideFromProperty set, the fixed ValueOverride from the target side is
                // written and no facet is read; otherwise the value comes from the facet named by
                // FromProperty.
                var cubsValue = prop.OverrideFromProperty ? to.ValueOverride : cubsObject.GetFacetValue(from.Facet);

                // A null value means there is nothing to write, so the property is skipped.
                if (cubsValue == null)
                {
                    continue;
                }

                object revitValue;
                ForgeTypeId parameterType = SpecTypeId.String.Text;
                // JSON numbers, integer or float, become a double with the Number spec, and every
                // other token is written as its text. Example: the integer 12 becomes 12.0 with
                // SpecTypeId.Number.
                if (cubsValue.Type == JTokenType.Float || cubsValue.Type == JTokenType.Integer)
                {
                    revitValue = cubsValue.Value<double>();
                    parameterType = SpecTypeId.Number;
                }
                else
                {
                    revitValue = cubsValue.ToString();
                }

                // A mapping without a target parameter name is skipped; this is checked only after
                // the value was converted.
                if (string.IsNullOrWhiteSpace(to.Property))
                {
                    continue;
                }
                var existingParameter = rvtElement.LookupParameter(to.Property);
                if (existingParameter != null)
                {
                    try
                    {
                        // The dynamic cast lets the runtime pick the Set overload that matches the
                        // boxed value, Set(double) or Set(string).
                        existingParameter.Set((dynamic)revitValue);
                    }
                    catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
                    {
                        // Read-only parameters are recognised only by this exact message text. Any
                        // other InvalidOperationException is rethrown, and other exception types
                        // are not caught here.
                        if (e.Message == "The parameter is read-only.")
                        {
                            // Some parameters are read-only (e.g. defined by the family rather than the instance).
                            // There's no benefit in crashing the plugin here, so log it and proceed.
                            Logger
                                .WithProperty("rvtElementId", rvtElement.Id.ToString())
                                .Error("Tried to fill read-only parameter '{Parameter}'", to.Property);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    // The binding uses the element's own category, which for a DirectShape may be
                    // Generic Models in place of the mapped one, and else the one passed in.
                    CreateProjectParameter(to.Property, "Podium", parameterType, GroupTypeId.Data, true, new List<Category> { rvtElement.Category ?? category });
                    // The new parameter's spec comes from the value being written, Number for
                    // numeric tokens and Text otherwise. If the binding did not attach a parameter
                    // to this element, the property is skipped.
                    var param = rvtElement.LookupParameter(to.Property);
                    if (param == null)
                        continue;
                    // Unlike the existing-parameter branch, exceptions from this Set are not
                    // caught and leave the method.
                    param.Set((dynamic)revitValue);
                }

            }
        }


        /// <summary>
        /// Defines a shared parameter in a throwaway file and binds it to the document as an
        /// instance or type parameter for the given categories, then puts back the application's
        /// shared parameter file setting.
        /// </summary>
        public void CreateProjectParameter(string parameterName, string groupName, ForgeTypeId parameterType, ForgeTypeId parameterGroup, bool instance, IEnumerable<Category> categoryList)
        {
            // The application-wide shared parameter file is saved so it can be restored once the
            // definition exists.
            var oldParameterFilename = RvtDocument.Application.SharedParametersFilename;

            // Create temp file; GetTempFileName makes its own empty file, deleted with this one
            var tempBaseName = System.IO.Path.GetTempFileName();
            var tempFileName = tempBaseName + ".txt";
            // Appending .txt gives a second path; File.Create makes that empty file, and the using
            // block closes the handle before Revit opens it.
            using (System.IO.File.Create(tempFileName)) { };
            // Revit reads and writes definitions in whatever file is set here, so the new group
            // and definition land in this empty file, where the group name cannot already exist.
            RvtDocument.Application.SharedParametersFilename = tempFileName;

            // Categories that do not allow bound parameters are dropped, so the binding may cover
            // fewer categories than requested.
            CategorySet catSet = ToCategorySet(categoryList);

            var definition =// IDE doesn't understand the typing provided by AddDefinition, so we cast it to ExternalDefinition. However, it's always ExternalDefinition
                RvtDocument.Application.OpenSharedParameterFile()
                .Groups.Create(groupName).Definitions.Create(
                    new ExternalDefinitionCreationOptions(parameterName, parameterType)) as ExternalDefinition;
            // The instance flag selects NewInstanceBinding or NewTypeBinding over the same
            // category set.
            Binding binding = instance ? RvtDocument.Application.Create.NewInstanceBinding(catSet) : RvtDocument.Application.Create.NewTypeBinding(catSet);
            // Insert attaches the definition to the document under parameterGroup; its boolean
            // result is not checked.
            RvtDocument.ParameterBindings.Insert(definition, binding, parameterGroup);

            // Restore the File
            RvtDocument.Application.SharedParametersFilename = oldParameterFilename;

            // Delete temp files
            System.IO.File.Delete(tempFileName);
            // Both the .txt file and the base file from GetTempFileName are removed, so a call
            // that completes leaves no temp files.
            System.IO.File.Delete(tempBaseName);
        }

        internal CategorySet ToCategorySet(IEnumerable<Category> categoryList)
        {
            // The set starts empty, so an input with no bindable categories yields an empty set.
            CategorySet catSet = RvtDocument.Application.Create.NewCategorySet();
            foreach (Category c in categoryList)
            {
                // AllowsBoundParameters is the only filter, and categories that fail it are
                // skipped without a log entry.
                if (c.AllowsBoundParameters == true)
                {
                    // IsItemBindable can be also useful, but it returns True for too many categories
                    // Can iterate over existing model parameters to detect which categories they bind
                    catSet.Insert(c);
                }
            }
            return catSet;
        }


        /// <summary>
        /// Maps CUBS types to Revit categories using MappingConfig.
        /// </summary>
        public Category MapCategory(string cubsType, string nature)
        {
            // 1. Certain 'spatial' types (corridors, lifts) always map to Rooms
            if (string.Equals(nature, "spatial", StringComparison.OrdinalIgnoreCase))
            {
                // These names are compared case-insensitively and only for the spatial nature.
                // This check runs before MappingConfig, so a configured mapping for, say, ("lift",
                // "spatial") is never used.
                if (string.Equals(cubsType, "corridor", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsType, "clusterCorridor", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsType, "cluster corridor", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsType, "liftArea", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsType, "lift", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cubsType, "elevator", StringComparison.OrdinalIgnoreCase))
                {
                    return Category.GetCategory(RvtDocument, BuiltInCategory.OST_Rooms);
                }
            }

            // 2. Normal mapping from MappingConfig
            if (MappingConfig.ContainsKey((cubsType, nature)))
            {
                var mapping = MappingConfig[(cubsType, nature)];
                // A configured mapping counts only when its ToType is a RevitTypeConfig whose
                // RevitCategory has an entry in CategoryMap; otherwise the fallbacks below apply.
                if (mapping.ToType is RevitTypeConfig revitType &&
                    CategoryMap.TryGetValue(revitType.RevitCategory, out var category))
                {
                    return category;
                }
            }

            // 3. Fallback based on nature
            if (string.Equals(nature, "spatial", StringComparison.OrdinalIgnoreCase))
                return Category.GetCategory(RvtDocument, BuiltInCategory.OST_Rooms);

            // Every remaining case, including a null nature, ends in Generic Models.
            return Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
        }

        /// <summary>
        /// Applies the optional Geometry.Style (color/opacity) from CUBSspeak JSON to a Revit element
        /// as a solid fill override.
        /// </summary>
        private void TryApplyStyleOverride(Element e, CubsObject o)
        {
            try
            {
                var style = o?.Geometry?.Primary?.Style as CubsGeometry.Style;
                var styleValue = style?.Value;
                // Only a CubsGeometry.Style with at least three colour channels is applied; in
                // every other case the element's graphics stay unchanged.
                if (styleValue?.Color == null || styleValue.Color.Count < 3) return;

                // 3D GEOMETRY (DirectShape, models, rooms, etc.):
                // solid fill with the provided color and opacity.
                ApplySolidFillOverride(e, styleValue);
            }
            catch (Exception ex)
            {
                // Failures are logged with the object's type and Id and not rethrown.
                Logger.Warn(ex, $"TryApplyStyleOverride failed for {o?.Type} {o?.Id}");
            }
        }

        /// <summary>
        /// Creates a DirectShape element with geometry based on CUBS data.
        /// </summary>
        public Element CreateElementByDirectShape(CubsObject cubsObject, Category category)
        {
            // The category is fetched again from this document by Id, and is replaced with Generic
            // Models when DirectShape does not accept it.
            var catLocal = Category.GetCategory(RvtDocument, category.Id);
            if (!DirectShape.IsValidCategoryId(category.Id, RvtDocument))
                catLocal = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);

            // Criteria objects, matched by Type or Nature in any letter case, first try
            // CreateSiteElement; if that returns null they continue to the generic geometry path
            // below.
            if (string.Equals(cubsObject.Type, "criteria", StringComparison.OrdinalIgnoreCase)
                || string.Equals(cubsObject.Nature, "criteria", StringComparison.OrdinalIgnoreCase))
            {
                var siteEl = CreateSiteElement(cubsObject);
                if (siteEl != null) return siteEl;
            }

            var geometry = CreateRevitGeometry(cubsObject);
            // When no geometry is built, no element is created and the caller receives null.
            if (geometry == null)
                return null;

            var shape = DirectShape.CreateElement(RvtDocument, catLocal.Id);
            shape.SetShape(geometry);
            // Styling runs after SetShape and is best-effort, since TryApplyStyleOverride logs its
            // own failures.
            TryApplyStyleOverride(shape, cubsObject);

            return shape;
        }



        public IList<GeometryObject> CreateRevitGeometry(CubsObject cubsObject)
        {
            // Primary geometry is read without a null check, so the object must carry
            // Geometry.Primary.
            var g = cubsObject.Geometry.Primary;

            // Calculate World Transform from Parents (Accumulated)
            var hasPlacement = CubsModel.TryFindParentId(cubsObject.Id, "isDecomposedBy", out var placementDecompId, out var placementDecomp);
            var plane = Plane3d.WorldXY;
            // The placement plane comes from the placement.value dynamic facet of the parent found
            // through the "isDecomposedBy" relation; without such a parent or its facets, the
            // geometry is placed on the world XY plane.
            if (hasPlacement && placementDecomp?.DynamicFacets != null)
                plane = placementDecomp.DynamicFacets["placement"]["value"].ToObject<Plane3d>();

            // The world transform accumulated over the parent chain is passed to the converter
            // together with the plane.
            var cumulativeTransform = FindWorldTransform(cubsObject.Id);

            // The material key is the Type alone, or the Type and the unitName facet joined by a
            // hyphen, which is the same key shape UpsertMaterialMap stores under.
            string matKey = cubsObject.DynamicFacets.ContainsKey("unitName")
                ? $"{cubsObject.Type}-{cubsObject.DynamicFacets["unitName"]}"
                : cubsObject.Type;

            // GetMaterial returns null when neither the map nor the project holds a match.
            var material = GetMaterial(RvtDocument, matKey);

            // ---- Force extrusion orientation when applicable (e.g., chillers) ----
            var oldPolicy = CubsGeometryToRevit.CurrentExtrusionFlipPolicy.Value;
            try
            {
                bool flip = false;
                string name = cubsObject?.Name ?? "";
                string type = cubsObject?.Type ?? "";
                string nature = cubsObject?.Nature ?? "";

                // Only services equipment whose name mentions a chiller or "air cooled" is
                // extruded in the negated direction (AllowShift). Everything else keeps PreserveVolume.
                if (type.Equals("equipment", StringComparison.OrdinalIgnoreCase)
                    && nature.Equals("services", StringComparison.OrdinalIgnoreCase))
                {
                    // The test is a case-insensitive substring match. Example: Type "Equipment",
                    // Nature "Services" and Name "Air Cooled Unit 2" set flip, while the same name
                    // with Nature "structural" keeps PreserveVolume.
                    if (name.Contains("chiller", StringComparison.OrdinalIgnoreCase)
                        || name.Contains("air cooled", StringComparison.OrdinalIgnoreCase))
                    {
                        flip = true;
                    }
                }
                CubsGeometryToRevit.CurrentExtrusionFlipPolicy.Value = flip
                    ? CubsGeometryToRevit.ExtrusionFlipPolicy.AllowShift
                    : CubsGeometryToRevit.ExtrusionFlipPolicy.PreserveVolume;

                // Units come from the primary geometry's own Unit value.
                return CubsGeometryToRevit.ToRevit(g, cumulativeTransform, plane, material, g.Unit);
            }
            finally
            {
                CubsGeometryToRevit.CurrentExtrusionFlipPolicy.Value = oldPolicy;
            }
        }


        /// <summary>
        /// Extrudes a precomputed outline into a solid and stores it as a Generic Models
        /// DirectShape tagged with the object's Id and styled like other shapes; any failure
        /// returns null.
        /// </summary>
        private Element CreateSpatialVolumeDirectShape(
            CubsObject cubsObject,
            SpatialGeoData spatial,
            string nameOverride = null)
        {
            try
            {
                // Build CurveLoop from outline
                var curveLoop = new CurveLoop();
                // The outline curves are appended in the given order, and the extrusion below
                // needs them to form one closed loop.
                foreach (Curve c in spatial.Outline)
                    curveLoop.Append(c);

                // Basements, matched in any letter case, extrude downward from the outline by
                // spatial.Height; every other type extrudes upward.
                var extrusionDir = string.Equals(cubsObject.Type, "basement", StringComparison.OrdinalIgnoreCase)
                    ? -XYZ.BasisZ
                    : XYZ.BasisZ;

                var solid = GeometryCreationUtilities.CreateExtrusionGeometry(
                    new List<CurveLoop> { curveLoop },
                    extrusionDir,                  // <- explicit direction
                    spatial.Height
                );
                if (solid == null)
                    return null;
                // Generic model category
                var cat = Category.GetCategory(RvtDocument, BuiltInCategory.OST_GenericModel);
                var ds = DirectShape.CreateElement(RvtDocument, cat.Id);
                // Without a name override the label is the object's Name, else its Type, followed
                // by " (Spatial Volume)".
                ds.Name = nameOverride ?? $"{cubsObject.Name ?? cubsObject.Type} (Spatial Volume)";

                ds.SetShape(new List<GeometryObject> { solid });

                // Optional: write Podium ID instance param
                try
                {
                    // Failures to create or set the parameter are ignored, so the volume is still
                    // returned without its Podium ID.
                    CreateProjectParameter("Podium ID", "Podium", SpecTypeId.String.Text, GroupTypeId.Data, true, new List<Category> { cat });
                    ds.LookupParameter("Podium ID")?.Set(cubsObject.Id.ToString());
                }
                catch { /* ignore param failures */ }

                // Apply optional Geometry.Style to the DirectShape
                TryApplyStyleOverride(ds, cubsObject);

                return ds;
            }
            catch (Exception ex)
            {
                // Errors from the loop, the extrusion or the element creation are logged with the
                // object Id and end in null.
                Logger.Warn(ex, $"CreateSpatialVolumeDirectShape failed for {cubsObject.Id}");
                return null;
            }
        }

        /// <summary>
        /// Gets a material from the material map, falling back to the project's "Default" material.
        /// </summary>
        public Material GetMaterial(Document doc, string materialKey)
        {
            // The map is checked first; on a miss the first project material named exactly
            // "Default" is returned, or null if there is none.
            if (MaterialMap.TryGetValue(materialKey, out var mappedMaterial))
                return mappedMaterial;
            // Fallback to Revit default material by name
            return new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>()
                .FirstOrDefault(x => x.Name == "Default");

        }
        /// <summary>
        /// Returns the material for a type and optional unit name. It reuses a cached entry first,
        /// then a document material named after the key plus "-Material", and only when both are
        /// missing creates one from the style and caches it.
        /// </summary>
        public Autodesk.Revit.DB.Material UpsertMaterialMap(
            string cubsType,
            string? unitName,
            CubsGeometry.StyleValue style,
            Dictionary<string, Autodesk.Revit.DB.Material> materialMap
        )
        {
            // Example: type "room" with unitName "A1" gives key "room-A1" and material name
            // "room-A1-Material"; a null unitName gives "room".
            string materialKey = unitName != null ? $"{cubsType}-{unitName}" : cubsType;

            // A cached null entry counts as a miss and is overwritten below.
            if (materialMap.TryGetValue(materialKey, out var cachedMaterial) && cachedMaterial != null)
                return cachedMaterial;

            var materialArtifactName = $"{materialKey}-Material";
            var existingByName = RvtDocument.GetMaterial(materialArtifactName);
            if (existingByName != null)
            {
                // A material found by name is cached, so later calls skip the document lookup.
                materialMap[materialKey] = existingByName;
                return existingByName;
            }

            // The defaults, fully opaque mid gray (200, 200, 200), apply when the style or its
            // colour is missing.
            double opacity = 1.0;
            byte r = 200, g = 200, b = 200;

            if (style != null)
            {
                // Opacity is clamped to 0..1, and colour channels are scaled by 255, truncated,
                // then clamped. Example: colour [0.5, 1.2, -0.1] gives 127, 255 and 0.
                opacity = Math.Clamp(style.Opacity, 0.0, 1.0);

                if (style.Color != null && style.Color.Count >= 3)
                {
                    r = (byte)Math.Clamp((int)(style.Color[0] * 255), 0, 255);
                    g = (byte)Math.Clamp((int)(style.Color[1] * 255), 0, 255);
                    b = (byte)Math.Clamp((int)(style.Color[2] * 255), 0, 255);
                }
                else
                {
                    Logger.Warn($"Style color missing/invalid for material key '{materialKey}'. Using default gray.");
                }
            }
            else
            {
                Logger.Warn($"Style is null for material key '{materialKey}'. Using default gray.");
            }

            ElementId id = Material.Create(RvtDocument, materialArtifactName);
            // If the new Id does not resolve to a Material, the project's "Default" material is
            // returned instead and nothing is cached.
            if (RvtDocument.GetElement(id) is not Autodesk.Revit.DB.Material m)
            {
                return new FilteredElementCollector(RvtDocument)
                    .OfClass(typeof(Autodesk.Revit.DB.Material))
                    .Cast<Autodesk.Revit.DB.Material>()
                    .FirstOrDefault(x => x.Name == "Default");
            }

            // Transparency is the complement of opacity in percent: opacity 0.25 gives 75, and a
            // null style gives 0.
            int transparency = (int)(100.0 * (1.0 - opacity));
            transparency = Math.Clamp(transparency, 0, 100);

            var color = new Color(r, g, b);
            m.Color = color;
            m.Transparency = transparency;

            // When the project has a "<Solid fill>" pattern, cut faces also show a solid fill in
            // the same colour.
            var solidFillPattern = RvtDocument.GetFillPattern("<Solid fill>");
            if (solidFillPattern != null)
            {
                m.CutForegroundPatternId = solidFillPattern.Id;
                m.CutForegroundPatternColor = color;
            }

            // The new material is cached under the key, so later calls for the same type and unit
            // reuse it.
            materialMap[materialKey] = m;
            return m;
        }


        /// <summary>
        /// Lightweight helper to find a Room Tag family symbol (type) loaded in the project.
        /// </summary>
        private FamilySymbol GetAnyRoomTagSymbol()
        {
            var roomTagCatId = Category.GetCategory(RvtDocument, BuiltInCategory.OST_RoomTags)?.Id;
            // Without a room tag category no tag type can be found, so null is returned.
            if (roomTagCatId == null) return null;

            // Returns the first family type, in collector order, whose category is Room Tags, or
            // null; the type may still be inactive, which EnsureFamilySymbolActive handles.
            return new FilteredElementCollector(RvtDocument)
                .OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Category != null && s.Category.Id == roomTagCatId);
        }

        /// <summary>
        /// Finds any TextNoteType in the project. Used as a non-family tag fallback.
        /// </summary>
        private bool TryGetTextNoteTypeId(out ElementId textTypeId)
        {
            // The out value starts invalid, so every false return leaves it as InvalidElementId.
            textTypeId = ElementId.InvalidElementId;
            try
            {
                // Any text note type is accepted, and the first one the collector yields is used.
                var type = new FilteredElementCollector(RvtDocument)
                    .OfClass(typeof(TextNoteType))
                    .Cast<TextNoteType>()
                    .FirstOrDefault();
                if (type == null)
                {
                    Logger.Warn("[TagFallback] No TextNoteType found in project. Text fallback cannot be created.");
                    return false;
                }
                textTypeId = type.Id;
                return textTypeId != ElementId.InvalidElementId;
            }
            catch (Exception ex)
            {
                // Collector failures are logged and reported as false instead of propagating.
                Logger.Warn(ex, "[TagFallback] Failed to get TextNoteType");
                return false;
            }
        }

        /// <summary>
        /// Activates a family symbol if needed so it can be placed in the document.
        /// </summary>
        private bool EnsureFamilySymbolActive(FamilySymbol symbol)
        {
            if (symbol == null) return false;
            try
            {
                // Activation runs only for inactive types; an already active type returns true
                // without touching the document.
                if (!symbol.IsActive)
                {
                    symbol.Activate();
                    // The document is regenerated so the newly activated type is ready for
                    // placement; a failed regeneration is ignored and the call still counts as a
                    // success.
                    try { RvtDocument.Regenerate(); } catch { }
                }
                return true;
            }
            catch
            {
                // An exception from Activate is reported as false.
                return false;
            }
        }
    }
}
