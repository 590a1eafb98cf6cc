using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Newtonsoft.Json.Linq;
using NLog;
using brabedex.Models.CubsModel.CubsObject;
using brabedex.Models.CubsModel.CubsObject.Geometry;
using brabedex.Models.CubsModel.CubsObject.Geometry.Primitives;
using brabedex.Services.Mapper.Steel;
using brabedex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Transform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;
using Vector3 = System.Numerics.Vector3;

namespace brabedex.Lib
{
    /// <summary>
    /// Makes native Revit elements on the storey's level for the CUBS objects that have a native
    /// counterpart: walls and floors, steel and precast members as family instances, and MEP curves.
    /// Null from CreateElements means nothing was made, and the caller falls back to a DirectShape.
    /// Everything here changes the document, so it runs inside the caller's transaction.
    /// </summary>
    public class CubsToRevitFamilyGenerator
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Document _doc;
        // The factory's own map, filled as storeys become levels.
        private readonly Dictionary<Guid, Level> _levelMap;

        public CubsToRevitFamilyGenerator(Document doc, Dictionary<Guid, Level> levelMap)
        {
            _doc = doc;
            _levelMap = levelMap;
        }

        public List<Element> CreateElements(CubsObject cubsObject, Transform worldTransform, Plane3d hostPlacement, Guid storeyId, Material material)
        {
            var geometry = cubsObject?.Geometry?.Primary;
            if (geometry?.Value == null || !_levelMap.TryGetValue(storeyId, out var level))
                return null;

            // Scale is dropped, as the DirectShape converters do.
            var placement = new Transform(worldTransform.Position, worldTransform.Rotation);

            try
            {
                var created = cubsObject.Type switch
                {
                    Constants.WALL => CreateWalls(cubsObject, geometry, placement, hostPlacement, level, material),
                    Constants.SLAB => CreateFloor(geometry, placement, level, material),
                    Constants.DISTRIBUTION_ELEMENT => CreateMepCurves(cubsObject, geometry, placement, level),
                    // column, beam, joist, pile, pileCap, and joist-like steel routed here by the factory
                    _ => CreateStructuralMember(cubsObject, geometry, placement, level, material),
                };
                return created?.Count > 0 ? created : null;
            }
            catch (Exception ex)
            {
                Logger.WithProperty("cubsObjectId", cubsObject.Id)
                    .WithProperty("type", cubsObject.Type)
                    .Warn(ex, "Native element creation failed. Falling back to DirectShape.");
                return null;
            }
        }

        /// <summary>
        /// One wall per spine segment, its type as wide as the spine and layered in the material. The spine
        /// is extruded along the host plane's normal, so only a host plane within 60° of upright gives walls.
        /// </summary>
        private List<Element> CreateWalls(CubsObject cubsObject, UGeometry geometry, Transform placement, Plane3d hostPlacement, Level level, Material material)
        {
            if (geometry.Value is not ExtrudedSpine2d spine || spine.Profile?.Points == null || spine.Profile.Points.Count < 2)
                return null;

            var normal = hostPlacement.ZAxis.ToXYZRaw().SafeNormalize();
            if (Math.Abs(normal.Z) <= 0.5)
                return null;

            var unit = geometry.Unit;
            var wallType = GetOrCreateHostType<WallType>(spine.Profile.Width.ToRevit(unit), material);
            if (wallType == null)
                return null;

            // A negative depth hangs the wall below its spine.
            float baseZ = spine.Depth < 0 ? (float)spine.Depth : 0f;
            double height = Math.Abs(spine.Depth).ToRevit(unit);
            bool structural = string.Equals(cubsObject.Nature, "structural", StringComparison.OrdinalIgnoreCase);

            var walls = new List<Element>();
            var points = spine.Profile.Points;
            for (int i = 0; i < points.Count - 1; i++)
            {
                var start = placement.TransformPoint(new Vector3(points[i].X, points[i].Y, baseZ)).ToXYZ(unit);
                var end = placement.TransformPoint(new Vector3(points[i + 1].X, points[i + 1].Y, baseZ)).ToXYZ(unit);
                var line = Line.CreateBound(new XYZ(start.X, start.Y, level.Elevation), new XYZ(end.X, end.Y, level.Elevation));
                try
                {
                    walls.Add(Wall.Create(_doc, line, wallType.Id, level.Id, height, start.Z - level.Elevation, false, structural));
                }
                catch (Autodesk.Revit.Exceptions.ArgumentException ex) when (ex.Message == Constants.WALL_CURVE_EXCEPTION)
                {
                    Logger.WithProperty("cubsObjectId", cubsObject.Id).WithProperty("segment", i)
                        .Warn("Spine segment is not valid for a wall. Segment skipped.");
                }
            }
            return walls;
        }

        /// <summary>
        /// A floor from the outer loop, as thick as the extrusion, its top at the higher of the two faces.
        /// </summary>
        private List<Element> CreateFloor(UGeometry geometry, Transform placement, Level level, Material material)
        {
            if (geometry.Value is not Extrusion2d ext || ext.Profile?.OuterLoop == null || Math.Abs(ext.Depth) < Constants.TOLERANCE)
                return null;

            var unit = geometry.Unit;
            if (Math.Abs(placement.TransformDirection(Vector3.UnitZ).Z) <= 0.5)
                return null;

            var points = new List<XYZ>();
            foreach (var p in ext.Profile.OuterLoop)
            {
                var w = placement.TransformPoint(new Vector3(p.X, p.Y, 0f)).ToXYZ(unit);
                var onLevel = new XYZ(w.X, w.Y, level.Elevation);
                if (points.Count == 0 || !points[^1].IsAlmostEqualTo(onLevel))
                    points.Add(onLevel);
            }
            if (points.Count > 1 && points[0].IsAlmostEqualTo(points[^1]))
                points.RemoveAt(points.Count - 1);
            if (points.Count < 3)
                return null;

            var floorType = GetOrCreateHostType<FloorType>(Math.Abs(ext.Depth).ToRevit(unit), material);
            if (floorType == null)
                return null;

            var loop = CurveLoop.Create(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());
            var floor = Floor.Create(_doc, new List<CurveLoop> { loop }, floorType.Id, level.Id);

            var first = ext.Profile.OuterLoop[0];
            double bottom = placement.TransformPoint(new Vector3(first.X, first.Y, 0f)).ToXYZ(unit).Z;
            double top = placement.TransformPoint(new Vector3(first.X, first.Y, (float)ext.Depth)).ToXYZ(unit).Z;
            floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM)?.Set(Math.Max(bottom, top) - level.Elevation);
            return new List<Element> { floor };
        }

        /// <summary>
        /// A single-layer type of that width in that material, named as Revit names its types
        /// ("Generic - 200mm"); made once by duplicating a type of the document.
        /// </summary>
        private T GetOrCreateHostType<T>(double width, Material material) where T : HostObjAttributes
        {
            if (width <= 0)
                return null;

            var name = $"{material?.Name ?? "Generic"} - {Math.Round(UnitUtils.ConvertFromInternalUnits(width, UnitTypeId.Millimeters))}mm";
            var types = new FilteredElementCollector(_doc).OfClass(typeof(T)).Cast<T>().ToList();
            var existing = types.FirstOrDefault(t => t.Name == name);
            if (existing != null)
                return existing;

            var template = types.FirstOrDefault(t => t is not WallType wallType || wallType.Kind == WallKind.Basic);
            if (template == null)
                return null;

            var type = (T)template.Duplicate(name);
            var materialId = material?.Id ?? template.GetCompoundStructure().GetMaterialId(0);
            type.SetCompoundStructure(CompoundStructure.CreateSingleLayerCompoundStructure(MaterialFunctionAssignment.Structure, width, materialId));
            return type;
        }

        /// <summary>
        /// Steel sections (with their grade) through the Steel resolvers; precast columns and beams, bored
        /// piles and pile caps from their family file. Columns and beams run along the member's axis,
        /// piles and pile caps stand at its top.
        /// </summary>
        private List<Element> CreateStructuralMember(CubsObject cubsObject, UGeometry geometry, Transform placement, Level level, Material material)
        {
            var productType = ReadString(cubsObject, Constants.PRODUCT_TYPE_FACET_PATH);
            bool isSteel = SteelSectionCatalog.IsSteelBeamProduct(productType) || SteelSectionCatalog.IsSteelColumnProduct(productType);

            FamilySymbol symbol;
            if (isSteel)
            {
                symbol = SteelFamilySymbolResolver.GetOrCreateSteelSymbol(_doc, cubsObject, productType);
            }
            else if (productType != null && ProductToRevitFamilyMap.ProductRevitMap.TryGetValue(productType, out var familyFileName))
            {
                symbol = GetFamilySymbol(familyFileName);
            }
            else
            {
                Logger.WithProperty("cubsObjectId", cubsObject.Id).WithProperty("productType", productType)
                    .Info("No native family for this product type. Falling back to DirectShape.");
                return null;
            }

            if (symbol == null || !TryGetMemberAxis(geometry, placement, out var start, out var end))
                return null;

            var structuralType =
                SteelSectionCatalog.IsSteelColumnProduct(productType) || productType == Products.PRECAST_RC_COLUMN ? StructuralType.Column
                : SteelSectionCatalog.IsSteelBeamProduct(productType) || productType == Products.PRECAST_RC_BEAM ? StructuralType.Beam
                : StructuralType.Footing; // Products.BORED_PILE, Products.RC_PILECAP

            FamilyInstance instance;
            if (structuralType == StructuralType.Footing)
            {
                instance = _doc.Create.NewFamilyInstance(start.Z > end.Z ? start : end, symbol, level, structuralType);
            }
            else
            {
                // A column runs from its base up.
                if (structuralType == StructuralType.Column && start.Z > end.Z)
                    (start, end) = (end, start);
                instance = _doc.Create.NewFamilyInstance(Line.CreateBound(start, end), symbol, level, structuralType);
            }

            if (isSteel)
                SteelMaterialResolver.ApplyStructuralMaterial(_doc, instance, cubsObject);
            else if (material != null)
                instance.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM)?.Set(material.Id);

            if (structuralType == StructuralType.Beam)
                ApplyCrossSectionRotation(cubsObject, instance, end - start, placement);

            return new List<Element> { instance };
        }

        /// <summary>
        /// The member's axis in world coordinates: an extruded profile's centre from its base to its
        /// depth, or an extrusion path from its first to its last point.
        /// </summary>
        private static bool TryGetMemberAxis(UGeometry geometry, Transform placement, out XYZ start, out XYZ end)
        {
            start = end = null;
            Vector3 a, b;
            switch (geometry.Value)
            {
                case Extrusion2d ext when ext.Profile?.OuterLoop?.Count > 0 && Math.Abs(ext.Depth) > Constants.TOLERANCE:
                    var loop = ext.Profile.OuterLoop;
                    // A closing point that repeats the first would pull the centre towards it.
                    if (loop.Count > 1 && loop[0] == loop[^1])
                        loop = loop.Take(loop.Count - 1).ToList();
                    var centre = new Vector3(loop.Average(p => p.X), loop.Average(p => p.Y), 0f);
                    a = centre;
                    b = centre + new Vector3(0f, 0f, (float)ext.Depth);
                    break;
                case Extrusion3dAlongPolyline sweep when sweep.ExtrusionPath?.Count > 1:
                    a = sweep.ExtrusionPath[0];
                    b = sweep.ExtrusionPath[^1];
                    break;
                default:
                    return false;
            }

            start = placement.TransformPoint(a).ToXYZ(geometry.Unit);
            end = placement.TransformPoint(b).ToXYZ(geometry.Unit);
            return true;
        }

        /// <summary>
        /// Turns the beam's section so that its up follows the element's own (local Z, or local Y where
        /// local Z runs along the beam) instead of Revit's default, world Z.
        /// </summary>
        private static void ApplyCrossSectionRotation(CubsObject cubsObject, FamilyInstance beam, XYZ axis, Transform placement)
        {
            axis = axis.SafeNormalize();
            // A vertical member has no default up to turn from.
            if (Math.Abs(axis.Z) > 0.99)
                return;

            var up = placement.TransformDirection(Vector3.UnitZ).ToXYZRaw().SafeNormalize();
            if (Math.Abs(up.DotProduct(axis)) > 0.5)
                up = placement.TransformDirection(Vector3.UnitY).ToXYZRaw().SafeNormalize();

            var rotation = BeamRotDebug.SignedAngleOnAxis(XYZ.BasisZ, up, axis);
            if (double.IsNaN(rotation))
                return;

            BeamRotDebug.Log("CrossSection", $"id={cubsObject.Id} axis={BeamRotDebug.V(axis)} up={BeamRotDebug.V(up)} rotation={BeamRotDebug.Deg(rotation):0.##}°");
            beam.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE)?.Set(rotation);
        }

        /// <summary>
        /// The (first) type of the family in that file, loaded as the steel families are
        /// (SteelFamilySymbolResolver.LoadFamily) when the document lacks it.
        /// </summary>
        private FamilySymbol GetFamilySymbol(string familyFileName)
        {
            var familyName = Path.GetFileNameWithoutExtension(familyFileName);
            var family = FindFamily(familyName);
            if (family == null)
            {
                SteelFamilySymbolResolver.LoadFamily(_doc, familyFileName);
                family = FindFamily(familyName);
                if (family == null)
                {
                    Logger.WithProperty("RevitFamily", familyFileName).WithProperty("RevitVersion", Constants.REVIT_VERSION)
                        .Warn("Family could not be loaded. Falling back to DirectShape.");
                    return null;
                }
            }

            var symbol = family.GetFamilySymbolIds().Select(_doc.GetElement).OfType<FamilySymbol>().FirstOrDefault();
            if (symbol != null)
                SteelFamilySymbolResolver.EnsureSymbolActive(_doc, symbol);
            return symbol;
        }

        private Family FindFamily(string familyName) =>
            new FilteredElementCollector(_doc).OfClass(typeof(Family)).Cast<Family>()
                .FirstOrDefault(f => string.Equals(f.Name, familyName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// One pipe, duct or cable tray per segment of the run, of the type its product names
        /// (Systems.MepCurveTypeIdMap) and, for pipes and ducts, in the system type its system names
        /// (Systems.SystemRevitMap).
        /// </summary>
        private List<Element> CreateMepCurves(CubsObject cubsObject, UGeometry geometry, Transform placement, Level level)
        {
            var productType = ReadString(cubsObject, Constants.MEP_PRODUCT_TYPE_FACET_PATH, Constants.MEP_PRODUCT_TYPE_FACET_PATH_ALT);
            if (productType == null || !Systems.MepCurveTypeIdMap.TryGetValue(productType, out var category))
            {
                Logger.WithProperty("cubsObjectId", cubsObject.Id).WithProperty("productType", productType)
                    .Info("No MEP curve for this product type. Falling back to DirectShape.");
                return null;
            }

            if (!TryGetRun(geometry, placement, out var points, out var width, out var height))
                return null;

            var typeId = new FilteredElementCollector(_doc).OfClass(typeof(MEPCurveType)).OfCategory(category).FirstElementId();
            if (typeId == ElementId.InvalidElementId)
                return null;

            var systemName = ReadString(cubsObject, Constants.MEP_SYSTEM_FACET_PATH, Constants.MEP_SYSTEM_FACET_PATH_ALT, Constants.MEP_SYSTEM_FACET_PATH_ALT_PLUMBING);
            var curves = new List<Element>();
            for (int i = 0; i < points.Count - 1; i++)
            {
                XYZ start = points[i], end = points[i + 1];
                switch (category)
                {
                    case BuiltInCategory.OST_PipeCurves:
                        var pipe = Pipe.Create(_doc, FindSystemTypeId(typeof(PipingSystemType), systemName), typeId, level.Id, start, end);
                        pipe.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM)?.Set(Math.Max(width, height));
                        curves.Add(pipe);
                        break;
                    case BuiltInCategory.OST_DuctCurves:
                        var duct = Duct.Create(_doc, FindSystemTypeId(typeof(MechanicalSystemType), systemName), typeId, level.Id, start, end);
                        duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM)?.Set(width);
                        duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM)?.Set(height);
                        curves.Add(duct);
                        break;
                    case BuiltInCategory.OST_CableTray:
                        var tray = CableTray.Create(_doc, typeId, start, end, level.Id);
                        tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM)?.Set(width);
                        tray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM)?.Set(height);
                        curves.Add(tray);
                        break;
                }
            }
            return curves;
        }

        /// <summary>
        /// The run's centre line in world coordinates with its size across: a swept disk's directrix and
        /// diameter, or an extrusion path and the extent of its profile (height vertical, width across).
        /// </summary>
        private static bool TryGetRun(UGeometry geometry, Transform placement, out List<XYZ> points, out double width, out double height)
        {
            points = null;
            width = height = 0;
            var unit = geometry.Unit;
            switch (geometry.Value)
            {
                case SweptDisk disk when disk.Directrix?.Value is Polyline directrix && directrix.Points?.Count > 1:
                    points = directrix.Points.Select(p => placement.TransformPoint(p).ToXYZ(unit)).ToList();
                    width = height = (2 * disk.Radius).ToRevit(unit);
                    return true;
                case Extrusion3dAlongPolyline sweep when sweep.ExtrusionPath?.Count > 1 && sweep.Profile?.OuterLoop?.Count > 2:
                    points = sweep.ExtrusionPath.Select(p => placement.TransformPoint(p).ToXYZ(unit)).ToList();
                    var profile = sweep.Profile.OuterLoop.Select(p => placement.TransformPoint(p).ToXYZ(unit)).ToList();
                    double dx = profile.Max(p => p.X) - profile.Min(p => p.X);
                    double dy = profile.Max(p => p.Y) - profile.Min(p => p.Y);
                    double dz = profile.Max(p => p.Z) - profile.Min(p => p.Z);
                    var direction = (points[^1] - points[0]).SafeNormalize();
                    if (Math.Abs(direction.Z) > 0.7)
                    {
                        // A riser: its section lies flat.
                        width = dx;
                        height = dy;
                    }
                    else
                    {
                        width = Math.Abs(direction.X) > Math.Abs(direction.Y) ? dy : dx;
                        height = dz;
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The system type of that class whose classification the system's name maps to; the first of the
        /// class when the name maps to none.
        /// </summary>
        private ElementId FindSystemTypeId(Type systemTypeClass, string systemName)
        {
            var systemTypes = new FilteredElementCollector(_doc).OfClass(systemTypeClass).Cast<MEPSystemType>().ToList();
            var match = systemName != null && Systems.SystemRevitMap.TryGetValue(systemName, out var classification)
                ? systemTypes.FirstOrDefault(t => t.SystemClassification == classification)
                : null;
            return (match ?? systemTypes.FirstOrDefault())?.Id ?? ElementId.InvalidElementId;
        }

        private static string ReadString(CubsObject cubsObject, params string[] facetPaths) =>
            facetPaths.Select(cubsObject.GetFacetValue)
                .Where(token => token?.Type == JTokenType.String)
                .Select(token => token.Value<string>())
                .FirstOrDefault(value => !string.IsNullOrWhiteSpace(value));
    }
}
