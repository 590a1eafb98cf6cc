using System;
using System.Linq;
using System.Numerics;
using brabedex.Dtos;
using Newtonsoft.Json;
using Xunit;

namespace brabedex.Tests.Mapper
{
    /// <summary>
    /// The model's own ordering and placement lookups, which the factory runs on every model it is
    /// given: a building (no project, no criteria), a storey placed at (10, 0, 3) in it and turned
    /// a quarter about Z, a column 1 m along the storey's X, and a zone under the storey on a link
    /// whose facets hold no placement.
    /// </summary>
    public class CubsModelTests
    {
        private static readonly Guid Building = Id(1), Storey = Id(2), Column = Id(3), Zone = Id(4);

        private static Guid Id(int n) => new($"00000000-0000-4000-8000-{n:D12}");

        private static string Link(int id, Guid source, Guid target, string facets) =>
            $"{{\"id\": \"{Id(100 + id)}\", \"type\": \"isDecomposedBy\", \"sourceId\": \"{source}\", \"targetId\": \"{target}\", \"dynamicFacets\": {facets}}}";

        private static string Placement(string origin, string xAxis, string yAxis) =>
            $"{{\"placement\": {{\"value\": {{\"origin\": {origin}, \"xAxis\": {xAxis}, \"yAxis\": {yAxis}, \"zAxis\": {{\"x\": 0, \"y\": 0, \"z\": 1}}}}}}}}";

        private static CubsModel Model()
        {
            string Element(Guid id, string type) => $"{{\"id\": \"{id}\", \"type\": \"{type}\", \"nature\": \"spatial\"}}";
            return JsonConvert.DeserializeObject<CubsModel>($@"{{
                ""elements"": [{Element(Column, "column")}, {Element(Zone, "zone")}, {Element(Storey, "storey")}, {Element(Building, "building")}],
                ""relationships"": [
                    {Link(1, Storey, Column, Placement("{\"x\": 1, \"y\": 0, \"z\": 0}", "{\"x\": 1, \"y\": 0, \"z\": 0}", "{\"x\": 0, \"y\": 1, \"z\": 0}"))},
                    {Link(2, Storey, Zone, "{\"unitName\": \"A\"}")},
                    {Link(3, Building, Storey, Placement("{\"x\": 10, \"y\": 0, \"z\": 3}", "{\"x\": 0, \"y\": 1, \"z\": 0}", "{\"x\": -1, \"y\": 0, \"z\": 0}"))}
                ]}}");
        }

        [Fact]
        public void SortModelByParent_WithoutProjectOrCriteria_KeepsEveryElementParentsFirst()
        {
            CubsModel model = Model();

            model.SortModelByParent();

            Assert.Equal(new[] { Building, Storey, Column, Zone }, model.Elements.Select(e => e.Id));
            Assert.Equal(3, model.Relationships.Count);
        }

        [Fact]
        public void Placements_ComposeFromTheRootDown_AndALinkWithoutPlacementIsTheWorldPlane()
        {
            CubsModel model = Model();

            // The column's (1, 0, 0) in the storey, turned a quarter and moved by (10, 0, 3).
            var expected = new Vector3(10, 1, 3);
            Assert.True(Vector3.Distance(expected, model.FindRelativeTransform(Column).Position) < 1e-5);
            Assert.True(Vector3.Distance(expected, model.FindGlobalPlacement(Column)) < 1e-5);

            Assert.True(Vector3.Distance(new Vector3(10, 0, 3), model.FindRelativeTransform(Zone).Position) < 1e-5);
            Assert.True(Vector3.Distance(new Vector3(10, 0, 3), model.FindGlobalPlacement(Zone)) < 1e-5);
        }
    }
}
