/*
 * Edits a Revit-side property config. The constructor copies Property, Unit and ValueOverride into
 * tracked properties, and UpdateModel writes them back into the same model object and returns it
 * for PropertyMapVM.UpdateModel.
 */
using Newtonsoft.Json.Linq;
using brabedex.Models.Mapper;
using brabedex.ViewModels;

namespace brabedex.ViewModels.Mapper
{
    public class RevitPropertyConfigVM : TrackableVM
    {
        public RevitPropertyConfig Model { get; set; }

        private string property;
        public string Property { get => property; set { SetAndTrack(ref property, value); OnPropertyChanged(nameof(Property)); } }

        private string unit;
        public string Unit { get => unit; set { SetAndTrack(ref unit, value); OnPropertyChanged(nameof(Unit)); } }

        private JToken valueOverride;
        public JToken ValueOverride { get => valueOverride; set { SetAndTrack(ref valueOverride, value); OnPropertyChanged(nameof(ValueOverride)); } }

        public RevitPropertyConfigVM(RevitPropertyConfig model)
        {
            Model = model;
            Property = model.Property;
            Unit = model.Unit;
            ValueOverride = model.ValueOverride;
            AcceptChanges();
        }

        public RevitPropertyConfigVM()
        {
            
        }

        public RevitPropertyConfig UpdateModel()
        {
            Model.Property = property;
            Model.Unit = unit;
            // JToken is a reference type, so the model receives the same token instance the view
            // model holds, not a copy.
            Model.ValueOverride = valueOverride;
            return Model;
        }
    }

}
