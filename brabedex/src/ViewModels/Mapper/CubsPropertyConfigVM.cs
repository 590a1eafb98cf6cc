/*
 * Wraps a CubsPropertyConfig model for editing. The constructor copies Facet, Unit and
 * ValueOverride into tracked properties, and UpdateModel writes them back into the same model
 * instance and returns it, so a parent view model can rebuild its own model from it.
 */
using Newtonsoft.Json.Linq;
using brabedex.Models.Mapper;

namespace brabedex.ViewModels.Mapper
{
    public class CubsPropertyConfigVM : TrackableVM
    {
        public CubsPropertyConfig Model { get; set; }

        private string facet;
        public string Facet { get => facet; set { SetAndTrack(ref facet, value); OnPropertyChanged(nameof(Facet)); } }

        private string unit;
        public string Unit { get => unit; set { SetAndTrack(ref unit, value); OnPropertyChanged(nameof(Unit)); } }

        private JToken valueOverride;
        public JToken ValueOverride { get => valueOverride; set { SetAndTrack(ref valueOverride, value); OnPropertyChanged(nameof(ValueOverride)); } }

        public CubsPropertyConfigVM(CubsPropertyConfig model)
        {
            Model = model;
            Facet = model.Facet;
            Unit = model.Unit;
            ValueOverride = model.ValueOverride;
            // Runs only after all three tracked setters, so the copied values are what this call
            // accepts.
            AcceptChanges();
        }

        public CubsPropertyConfigVM()
        {
            
        }


        /// <summary>
        /// Model is null after the parameterless constructor, so this method needs the model-taking
        /// constructor to have run first.
        /// </summary>
        public CubsPropertyConfig UpdateModel()
        {
            Model.ValueOverride = valueOverride;
            Model.Facet = facet; Model.Unit = unit;
            return Model;
        }
    }

}
