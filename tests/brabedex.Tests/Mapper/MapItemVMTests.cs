/*
 * Tests MapItemVM, the view model that edits a MapItem. Edits mark it dirty against a baseline;
 * SaveChanges moves that baseline without touching the model, UpdateModel writes the edits back
 * into the same MapItem, Revert returns to the baseline, and Clone gives a copy with no pending
 * changes. WallMapping builds the common starting point: wall/physical mapped to Walls, with one
 * row mapping dynamicFacets.name to Mark.
 */
using brabedex.Models.Mapper;
using brabedex.ViewModels.Mapper;
using Newtonsoft.Json.Linq;
using Xunit;

namespace brabedex.Tests.Mapper
{
    /// <summary>
    /// The mapping editor: a MapItem edited through its MapItemVM, as the settings page does it.
    /// </summary>
    public class MapItemVMTests
    {
        private static MapItem WallMapping()
        {
            // FromType, ToType and the property ends must be cast to their config classes before
            // their fields can be set.
            MapItem item = MapItem.Empty;
            var from = (CubsTypeConfig)item.FromType;
            from.Type = "wall";
            from.Nature = "physical";
            ((RevitTypeConfig)item.ToType).RevitCategory = "Walls";
            PropertyMap mark = PropertyMap.Empty;
            ((CubsPropertyConfig)mark.FromProperty).Facet = "dynamicFacets.name";
            ((RevitPropertyConfig)mark.ToProperty).Property = "Mark";
            item.Properties.Add(mark);
            return item;
        }

        [Fact]
        public void Edits_MakeTheMappingDirty_AndReachTheModelOnSave()
        {
            MapItem item = WallMapping();
            var vm = new MapItemVM(item);
            Assert.False(vm.HasChanges());

            vm.ToType.RevitCategory = "Generic Models";
            Assert.True(vm.IsDirty);
            // Putting the old value back clears HasChanges, so changes are judged by value and not
            // by whether an edit happened.
            vm.ToType.RevitCategory = "Walls";
            Assert.False(vm.HasChanges());

            var mark = vm.Properties[0];
            // Edits on an existing row and a newly added row both count as changes.
            mark.OverrideFromProperty = true;
            mark.ToProperty.ValueOverride = new JValue(2.5);
            vm.AddProperty();
            vm.Properties[1].ToProperty.Property = "Comments";
            Assert.True(mark.IsDirty);
            Assert.True(vm.HasChanges());

            // After saving, the current state is the new baseline, so HasChanges is false again.
            vm.SaveChanges();
            Assert.False(vm.HasChanges());
            // Nothing reaches the model before UpdateModel, which the settings page calls on save.
            Assert.Single(item.Properties);

            // UpdateModel returns the MapItem the view model was built on, now holding the saved
            // category and both rows.
            Assert.Same(item, vm.UpdateModel());
            Assert.Equal("Walls", ((RevitTypeConfig)item.ToType).RevitCategory);
            Assert.Equal(2, item.Properties.Count);
            Assert.True(item.Properties[0].OverrideFromProperty);
            Assert.Equal(2.5, ((RevitPropertyConfig)item.Properties[0].ToProperty).ValueOverride.Value<double>());
            Assert.Equal("Comments", ((RevitPropertyConfig)item.Properties[1].ToProperty).Property);
        }

        [Fact]
        public void Revert_RestoresTheLoadedValues_AndTheMappingCanStillBeSaved()
        {
            MapItem item = WallMapping();
            ((RevitPropertyConfig)item.Properties[0].ToProperty).ValueOverride = new JValue("A");
            var vm = new MapItemVM(item);
            vm.Properties[0].ToProperty.ValueOverride = new JValue("B");
            vm.Revert();
            Assert.False(vm.HasChanges());
            Assert.Equal("A", vm.Properties[0].ToProperty.ValueOverride.Value<string>());

            // The edits include removing the only row, so Revert has to bring that row back as
            // well.
            vm.FromType.Nature = "virtual";
            vm.Properties[0].FromProperty.Facet = "dynamicFacets.code";
            vm.RemoveProperty(vm.Properties[0]);
            Assert.True(vm.HasChanges());

            vm.Revert();

            Assert.False(vm.HasChanges());
            Assert.Equal("physical", vm.FromType.Nature);
            var mark = Assert.Single(vm.Properties);
            Assert.Equal("dynamicFacets.name", mark.FromProperty.Facet);

            // The restored rows are copies of the loaded ones and write to the same models.
            vm.UpdateModel();
            PropertyMap saved = Assert.Single(item.Properties);
            Assert.Equal("Mark", ((RevitPropertyConfig)saved.ToProperty).Property);
        }

        [Fact]
        public void CopyKeptAsTheSettingsPagesBaseline_StartsWithoutChanges()
        {
            // The settings page keeps such copies on accept and puts them back on a revert.
            var copy = (MapItemVM)new MapItemVM(WallMapping()).Clone();

            // The copy starts with no pending changes, yet an edit made to it is still detected.
            Assert.False(copy.HasChanges());
            copy.Properties[0].ToProperty.Property = "Comments";
            Assert.True(copy.HasChanges());
        }
    }
}
