using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using brabedex.Dtos;
using brabedex.Models.Mapper;
using brabedex.Services.Mapper;
using brabedex.Utils;
using Xunit;
using CubsTransform = brabedex.Models.CubsModel.CubsObject.Geometry.Primitives.Transform;

namespace brabedex.Tests.Mapper
{
    /// <summary>
    /// "Load Model Json" as LoadByJsonCommand joins it: the file is read, told site or building
    /// view, and handed to MapperService with the mapping keyed by (Type, Nature). The command's
    /// entry names a WPF dialog, so its pieces are called here in the same order.
    /// </summary>
    public class LoadModelJsonTests
    {
        private const double FeetPerMetre = 1 / 0.3048;

        private readonly Document _doc = new();
        private readonly MapperService _mapper;

        public LoadModelJsonTests()
        {
            _mapper = new MapperService(new UIDocument(_doc));
        }

        [Fact]
        public void BuildingViewFile_WithDataWrapper_GivesLevelsPlansAndMappedDirectShapes()
        {
            CubsModel model = Read("building-view.json");
            Assert.Equal("BuildingView", Kind(model));
            Assert.Equal(10, model.Elements.Count);

            // Without a site model the command maps in the JSON's own coordinates.
            _mapper.MapCubsToRevit(model, Mapping(), (CubsTransform)null, true, true, false);

            // Level 01 (0 m) reuses the template's level at that height; Level 2 (4 m) is not
            // used by any storey and is deleted.
            var levels = Of<Level>().OrderBy(l => l.Elevation).ToList();
            Assert.Equal(new[] { 0.0, 3.5 }, levels.Select(l => Math.Round(l.Elevation / FeetPerMetre, 3)));
            Assert.Equal("Level 02", levels[1].Name);
            Assert.All(levels, l => Assert.Contains(Of<ViewPlan>(), p => p.GenLevel.Id == l.Id));

            var shapes = Of<DirectShape>();
            Assert.Equal(new[] { "", "Level 01", "Level 02", "Open Office 01 (Spatial Volume)" },
                shapes.Where(s => s.Category.Name == "Generic Models").Select(s => s.Name).OrderBy(n => n));
            // The round meeting room is no Extrusion2d, so it falls back to an unnamed Generic
            // Models shape, which still carries its room mapping's parameter.
            var meeting = Assert.Single(shapes, s => s.LookupParameter("Podium Function")?.AsString() == "meeting");
            Assert.Equal("Generic Models", meeting.Category.Name);

            var columns = shapes.Where(s => s.Category.Name == "Structural Columns").ToList();
            Assert.Equal(2, columns.Count);
            Assert.Equal("precastRCColumn", columns[0].LookupParameter("Podium Product Type").AsString());
            AssertBox(columns[0], (9.8, 5.8, 0), (10.2, 6.2, 3.5));
            // A round column on Level 02 whose negative depth hangs it down to Level 01.
            AssertBox(columns[1], (4.8, 4.8, 0), (5.2, 5.2, 3.5));

            var slab = Assert.Single(shapes, s => s.Category.Name == "Floors");
            Assert.Equal("CUBS", slab.LookupParameter("Podium Source").AsString());
            AssertBox(slab, (0, 0, 3.5), (20, 12, 3.75));

            // The wall's spine (2,2)-(18,2)-(18,10), 0.2 wide, mitred at its corner, 3 m deep.
            var wall = Assert.Single(shapes, s => s.Category.Name == "Walls");
            AssertBox(wall, (2, 1.9, 0), (18.1, 10, 3));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SiteViewFile_WithoutWrapper_GivesTheSiteElementsOnTheBuildingsPlacement(bool directShapesPlus)
        {
            CubsModel model = Read("site-view.json");
            Assert.Equal("SiteView", Kind(model));

            // A site file is its own transform source, as in the command and the window.
            if (directShapesPlus)
                _mapper.MapCubsToRevitDirectShapesPlus(model, Mapping(), model);
            else
                _mapper.MapCubsToRevit(buildingModel: model, mappingConfigs: Mapping(), model);

            var named = Of<DirectShape>().Where(s => !string.IsNullOrEmpty(s.Name)).ToDictionary(s => s.Name);
            Assert.Equal(new[] { "Build Zone", "Car Park P1", "Car Park P2", "Car Park P2 (Spatial Volume)", "Landscaping North-East", "Main Driveway", "Planning Envelope", "Site Layout (Boundary)" },
                named.Keys.OrderBy(n => n));
            Assert.Equal("pathway:driveway", named["Main Driveway"].LookupParameter("Zone Type").AsString());
            // A zone typed "Car Parking" is a parking surface like a parkingLot (and, as a zone, a
            // spatial volume too).
            Assert.Equal(named["Car Park P1"].LookupParameter("Zone Type").AsString(), named["Car Park P2"].LookupParameter("Zone Type").AsString());

            // The scenario base is the building's placement on the site, (35, 20, 0).
            AssertBox(named["Planning Envelope"], (40, 25, 0), (130, 85, 0.001));
            AssertBox(named["Main Driveway"], (35, 64, 0), (65, 68, 0.15));

            // No storey in a site model: the document's levels stay.
            Assert.Equal(2, Of<Level>().Count);
        }

        [Fact]
        public void ModelWithNoElements_CreatesNothingAndKeepsTheLevels()
        {
            CubsModel model = Read("empty-model.json");
            Assert.Empty(model.Elements);
            Assert.Equal("BuildingView", Kind(model));
            var levelsBefore = Of<Level>().Select(l => l.Id).ToList();

            _mapper.MapCubsToRevit(model, Mapping(), (CubsTransform)null, true, true, false);

            Assert.Empty(Of<DirectShape>());
            Assert.Equal(levelsBefore, Of<Level>().Select(l => l.Id));
        }

        [Fact]
        public void FileWhoseRootIsNotAnObject_FailsWithTheReadersMessage()
        {
            // Execute passes this exception's message back to Revit.
            var ex = Assert.Throws<JsonReaderException>(() => Read("not-an-object.json"));
            Assert.StartsWith("Error reading JObject from JsonReader. Current JsonReader item is not an object", ex.Message);
        }

        [Fact]
        public void EmbeddedMapperConfig_NamesCategoriesTheDocumentHas()
        {
            MapperConfig config = brabedex.Utils.Utils.LoadMappingConfigFile();
            var categories = _doc.GetAllCategories().Select(c => c.Name).ToHashSet();

            Assert.NotEmpty(config.MappingItems);
            Assert.All(config.MappingItems, i => Assert.Contains(i.ToType.RevitCategory, categories));
            // The command keys the mapping by (Type, Nature); a repeated pair would make it throw.
            Assert.Equal(config.MappingItems.Count, ToMappingDict(config).Count);
        }

        private static Dictionary<(string Type, string Nature), MapItem> Mapping() =>
            ToMappingDict(JsonConvert.DeserializeObject<MapperConfig>(File.ReadAllText(DataPath("mapper-config.json"))));

        private static Dictionary<(string Type, string Nature), MapItem> ToMappingDict(MapperConfig config) =>
            config.MappingItems.ToDictionary(i => ((i.FromType as CubsTypeConfig).Type as string, (i.FromType as CubsTypeConfig).Nature as string));

        private List<T> Of<T>() where T : Element =>
            new FilteredElementCollector(_doc).OfClass(typeof(T)).Cast<T>().ToList();

        private static void AssertBox(Element e, (double X, double Y, double Z) min, (double X, double Y, double Z) max)
        {
            var box = e.get_BoundingBox(null);
            Assert.Equal(new[] { min.X, min.Y, min.Z, max.X, max.Y, max.Z },
                new[] { box.Min.X, box.Min.Y, box.Min.Z, box.Max.X, box.Max.Y, box.Max.Z }.Select(v => Math.Round(v / FeetPerMetre, 3)));
        }

        private static string DataPath(string name) => Path.Combine(AppContext.BaseDirectory, "Data", name);

        private static CubsModel Read(string name) => (CubsModel)CallCommand("LoadCubsModelFromJson", DataPath(name));

        private static string Kind(CubsModel model) => CallCommand("DetectLoadedJsonModelKind", model).ToString();

        private static object CallCommand(string method, object argument)
        {
            try
            {
                return typeof(LoadByJsonCommand).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
