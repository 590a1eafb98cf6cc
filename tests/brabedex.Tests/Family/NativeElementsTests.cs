/*
 * Tests that mapping the building model onto its site in a fresh Revit document makes native
 * elements for the chosen discipline: walls, a floor, column and beam family instances, pipes and
 * a room. Generate reads both models and the mapper config from the Data folder beside the test
 * assembly, keys the mapping by (Type, Nature) and runs MapCubsToRevitFamily. The tests then
 * gather elements by class through All, find levels by height through LevelAt and read string
 * parameters through Text. OnSite turns building metres into expected site positions in Revit's
 * internal feet.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using brabedex.Dtos;
using brabedex.Models.Mapper;
using brabedex.Services.Mapper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace brabedex.Tests.Family
{
    /// <summary>
    /// "Generate Spatial / Structural / Services" and "Load Model Id" run MapCubsToRevitFamily with the
    /// building model and its site. The building (Data/family-building.json) has two storeys, an
    /// L-shaped spine wall, a slab on the upper storey, a precast and two steel columns (one of a
    /// section the catalogue lacks), a steel beam, a vent pipe run and a zone; the site
    /// (Data/family-site.json) places the building at (35, 20).
    /// </summary>
    public class NativeElementsTests
    {
        /// <summary>
        /// Multiplying metres by this gives internal feet, e.g. 3.5 m * (1 / 0.3048) ≈ 11.483 ft.
        /// </summary>
        private const double Feet = 1 / 0.3048;

        /// <summary>A point of the building, in metres, placed on the site, in feet.</summary>
        private static XYZ OnSite(double x, double y, double z) => new XYZ(x + 35, y + 20, z) * Feet;

        /// <summary>
        /// A caller may pass a document it has prepared beforehand; otherwise a new one is made.
        /// </summary>
        private static Document Generate(GenerationDiscipline discipline, Document doc = null)
        {
            var data = Path.Combine(AppContext.BaseDirectory, "Data");
            // Each data file wraps its model in a ModelDto, so the model is taken from its Data
            // property.
            CubsModel Read(string file) => JsonConvert.DeserializeObject<ModelDto>(File.ReadAllText(Path.Combine(data, file))).Data;
            var config = JsonConvert.DeserializeObject<MapperConfig>(File.ReadAllText(Path.Combine(data, "family-mapper-config.json")));
            // ToDictionary throws on a repeated (Type, Nature) pair, so each pair may appear only
            // once in the config.
            var mapping = config.MappingItems.ToDictionary(i => (i.FromType.Type, i.FromType.Nature));

            doc ??= new Document();
            // The building model comes first and the site model after the mapping; the site
            // supplies the (35, 20) offset that OnSite adds.
            new MapperService(new UIDocument(doc)).MapCubsToRevitFamily(Read("family-building.json"), mapping, Read("family-site.json"), true, true, discipline);
            return doc;
        }

        /// <summary>
        /// OfClass matches elements of exactly class T, so each list holds only that Revit class.
        /// </summary>
        private static List<T> All<T>(Document doc) where T : Element =>
            new FilteredElementCollector(doc).OfClass(typeof(T)).Cast<T>().ToList();

        /// <summary>
        /// Single fails on no match and on several, so each lookup also checks that one level, and
        /// only one, lies within 1e-6 ft of that height.
        /// </summary>
        private static Level LevelAt(Document doc, double metres) =>
            All<Level>(doc).Single(l => Math.Abs(l.Elevation - metres * Feet) < 1e-6);

        /// <summary>
        /// A missing parameter gives null through ?., so an expected text fails its assertion
        /// instead of throwing.
        /// </summary>
        private static string Text(Element e, string parameter) => e.LookupParameter(parameter)?.AsString();

        /// <summary>
        /// Counts are walls, floors, columns, beams, pipes, rooms: Structural gives the spine's two
        /// legs, the slab, two column instances and the beam, Services the two pipes of the vent
        /// run, Spatial the zone's room, and All the sum of the three.
        /// </summary>
        [Theory]
        [InlineData(GenerationDiscipline.All, 2, 1, 2, 1, 2, 1)]
        [InlineData(GenerationDiscipline.Structural, 2, 1, 2, 1, 0, 0)]
        [InlineData(GenerationDiscipline.Services, 0, 0, 0, 0, 2, 0)]
        [InlineData(GenerationDiscipline.Spatial, 0, 0, 0, 0, 0, 1)]
        public void Discipline_MakesTheNativeElementsOfThatDisciplineOnly(
            GenerationDiscipline discipline, int walls, int floors, int columns, int beams, int pipes, int rooms)
        {
            var doc = Generate(discipline);
            var instances = All<FamilyInstance>(doc);

            Assert.Equal(walls, All<Wall>(doc).Count);
            Assert.Equal(floors, All<Floor>(doc).Count);
            // Columns and beams are both FamilyInstance, so they are told apart by category.
            Assert.Equal(columns, instances.Count(i => i.Category.BuiltInCategory == BuiltInCategory.OST_StructuralColumns));
            Assert.Equal(beams, instances.Count(i => i.Category.BuiltInCategory == BuiltInCategory.OST_StructuralFraming));
            Assert.Equal(pipes, All<Pipe>(doc).Count);
            Assert.Equal(rooms, All<Autodesk.Revit.DB.Architecture.Room>(doc).Count);
        }

        [Fact]
        public void Structural_SteelAndPrecastMembersAreFamilyInstancesWithSectionGradeAndMaterial_UnknownSectionFallsBack()
        {
            var doc = Generate(GenerationDiscipline.Structural);
            var level1 = LevelAt(doc, 0);
            var instances = All<FamilyInstance>(doc);
            // Every instance, the beam included, must sit on the ground level at 0 m.
            Assert.All(instances, i => Assert.Equal(level1.Id, i.LevelId));
            string MaterialOf(FamilyInstance i) => doc.GetElement(i.get_Parameter(BuiltInParameter.STRUCTURAL_MATERIAL_PARAM).AsElementId())?.Name;

            var steelColumn = instances.Single(i => i.Symbol.FamilyName == "Podium_SteelColumn");
            Assert.Equal("310UC158", steelColumn.Symbol.Name);
            // Section sizes are stored in feet: 327 mm / 304.8 ≈ 1.0728 ft, compared to nine
            // decimals.
            Assert.Equal(327 / 304.8, steelColumn.Symbol.LookupParameter("d").AsDouble(), 9);
            Assert.Equal(311 / 304.8, steelColumn.Symbol.LookupParameter("bf").AsDouble(), 9);
            Assert.Equal("S460", MaterialOf(steelColumn));
            // The column's location is a line running from its base to its top.
            var axis = (Line)((LocationCurve)steelColumn.Location).Curve;
            // Building point (4, 6, 0) lies at site (39, 26, 0) m, about (127.953, 85.302, 0) ft.
            Assert.True(axis.GetEndPoint(0).IsAlmostEqualTo(OnSite(4, 6, 0), 1e-6));
            Assert.True(axis.GetEndPoint(1).IsAlmostEqualTo(OnSite(4, 6, 3.5), 1e-6));
            Assert.Equal("steelUCColumn", Text(steelColumn, "Podium Product Type"));

            var beam = instances.Single(i => i.Symbol.FamilyName == "Podium_SteelBeam");
            Assert.Equal("610UB125", beam.Symbol.Name);
            Assert.Equal("S355", MaterialOf(beam)); // no grade facet: the default grade
            var beamAxis = ((LocationCurve)beam.Location).Curve;
            // Only the beam's end point is checked; it lies 3.2 m up.
            Assert.True(beamAxis.GetEndPoint(1).IsAlmostEqualTo(OnSite(10, 6, 3.2), 1e-6));
            Assert.Equal(0, beam.get_Parameter(BuiltInParameter.STRUCTURAL_BEND_DIR_ANGLE).AsDouble(), 9);

            var rcColumn = instances.Single(i => i.Symbol.FamilyName == "PodiumRCColumn");
            Assert.Equal("column-Material", MaterialOf(rcColumn));
            Assert.Equal("precastRCColumn", Text(rcColumn, "Podium Product Type"));

            // The steel column whose section the catalogue lacks becomes the one DirectShape in
            // Structural Columns, yet keeps its product type.
            var fallback = Assert.Single(All<DirectShape>(doc), d => d.Category.BuiltInCategory == BuiltInCategory.OST_StructuralColumns);
            Assert.Equal("steelUCColumn", Text(fallback, "Podium Product Type"));
        }

        [Fact]
        public void Structural_SpineWallAndSlabAreWallsAndAFloorOnTheirStoreysLevels()
        {
            var doc = Generate(GenerationDiscipline.Structural);

            var walls = All<Wall>(doc);
            // Both legs of the spine stand on the ground level with a 200 mm structural type, 0.2
            // m ≈ 0.656 ft wide and 3.5 m high.
            Assert.All(walls, w =>
            {
                Assert.Equal(LevelAt(doc, 0).Id, w.LevelId);
                Assert.Equal("wall-Material - 200mm", w.WallType.Name);
                Assert.Equal(0.2 * Feet, w.Width, 9);
                Assert.Equal("wall-Material", doc.GetElement(w.WallType.GetCompoundStructure().GetMaterialId(0)).Name);
                Assert.Equal(3.5 * Feet, w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), 9);
                Assert.True(w.Structural);
                Assert.Equal("precastRCWall", Text(w, "Podium Product Type"));
            });
            // The legs meet at building (20, 0), site (55, 20): the test takes walls[0] as the leg
            // ending there and walls[1] as the leg starting there.
            var corner = OnSite(20, 0, 0);
            Assert.True(((LocationCurve)walls[0].Location).Curve.GetEndPoint(1).IsAlmostEqualTo(corner, 1e-6));
            Assert.True(((LocationCurve)walls[1].Location).Curve.GetEndPoint(0).IsAlmostEqualTo(corner, 1e-6));

            var floor = Assert.Single(All<Floor>(doc));
            // The slab belongs to the upper storey, whose level is at 3.5 m.
            Assert.Equal(LevelAt(doc, 3.5).Id, floor.LevelId);
            // The floor type's compound structure is 0.25 m thick.
            Assert.Equal(0.25 * Feet, floor.FloorType.GetCompoundStructure().GetWidth(), 9);
            Assert.Equal("slab-Material", doc.GetElement(floor.FloorType.GetCompoundStructure().GetMaterialId(0)).Name);
            // The slab hangs below its storey's plane, so its top is at the level.
            Assert.Equal(0, floor.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM).AsDouble(), 9);
            Assert.Equal("CUBS", Text(floor, "Podium Source"));
        }

        [Fact]
        public void Spatial_TheRoomIsTaggedOnceOnItsStoreysFloorPlan_NotOnACeilingPlanOfTheSameName()
        {
            // As in a default project, a ceiling plan of the ground level carries the storey's name.
            var doc = new Document();
            // The default document already has a level at 0 m, so LevelAt works before anything is
            // generated.
            var ceilingType = All<ViewFamilyType>(doc).Single(t => t.ViewFamily == ViewFamily.CeilingPlan);
            // The ceiling plan on the ground level takes the storey's name, so a lookup of the
            // plan by name alone could match it.
            ViewPlan.Create(doc, ceilingType.Id, LevelAt(doc, 0).Id).Name = "Level 01";

            // The prepared document is passed on so that the ceiling plan is already present
            // during generation.
            Generate(GenerationDiscipline.Spatial, doc);

            var tag = Assert.Single(All<Autodesk.Revit.DB.Architecture.RoomTag>(doc));
            var plan = (ViewPlan)doc.GetElement(tag.OwnerViewId);
            Assert.Equal(ViewType.FloorPlan, plan.ViewType);
            // Exactly one tag exists, and it is owned by a floor plan of the ground level, not by
            // the ceiling plan.
            Assert.Equal(LevelAt(doc, 0).Id, plan.GenLevel.Id);
        }

        [Fact]
        public void Services_DistributionElementIsAPipeRunInItsSystem()
        {
            var doc = Generate(GenerationDiscipline.Services);

            var pipes = All<Pipe>(doc);
            Assert.Equal(2, pipes.Count);
            Assert.All(pipes, p =>
            {
                Assert.Equal(LevelAt(doc, 0).Id, p.LevelId);
                Assert.Equal("Vent", doc.GetElement(p.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM).AsElementId()).Name);
                // Both pipes are 0.1 m in diameter, stored in feet.
                Assert.Equal(0.1 * Feet, p.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble(), 9);
                Assert.Equal("Fully Ventilated Plumbing System", Text(p, "Podium System"));
            });
            // The second pipe ends at building (10, 8, 3), so pipes[1] is the later segment of the
            // run.
            Assert.True(((LocationCurve)pipes[1].Location).Curve.GetEndPoint(1).IsAlmostEqualTo(OnSite(10, 8, 3), 1e-6));
        }
    }
}
