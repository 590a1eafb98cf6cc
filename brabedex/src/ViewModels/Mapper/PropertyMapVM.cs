/*
 * Edits one property map: an override flag plus a Cubs-side and a Revit-side property config, each
 * wrapped in its own child view model. The constructor copies the flag and builds both children.
 * UpdateModel writes the flag back and replaces the model's two configs with the children's
 * updated models.
 */
using brabedex.Models.Mapper;

namespace brabedex.ViewModels.Mapper
{
    public class PropertyMapVM : TrackableVM
    {
        public PropertyMap Model { get; set; }

        private bool overrideFromProperty;
        public bool OverrideFromProperty { get => overrideFromProperty; set { SetAndTrack(ref overrideFromProperty, value); OnPropertyChanged(nameof(OverrideFromProperty)); } }

        private CubsPropertyConfigVM fromProperty;
        public CubsPropertyConfigVM FromProperty { get => fromProperty; set { SetAndTrack(ref fromProperty, value); OnPropertyChanged(nameof(FromProperty)); } }


        private RevitPropertyConfigVM toProperty;
        public RevitPropertyConfigVM ToProperty { get => toProperty; set { SetAndTrack(ref toProperty, value); OnPropertyChanged(nameof(ToProperty)); } }

        public PropertyMapVM(PropertyMap model) 
        {            
            Model = model;
            OverrideFromProperty = model.OverrideFromProperty;
            FromProperty = new CubsPropertyConfigVM(model.FromProperty);
            ToProperty = new RevitPropertyConfigVM(model.ToProperty);
            // Follows all three setters, so the child view models assigned above are part of the
            // accepted state. The children each call AcceptChanges in their own constructors.
            AcceptChanges();
        }

        public PropertyMapVM()
        {
            
        }
        public PropertyMap UpdateModel()
        {
            Model.OverrideFromProperty = this.overrideFromProperty;
            Model.FromProperty = fromProperty.UpdateModel();
            Model.ToProperty = toProperty.UpdateModel();
            return Model;
        }
    }
}
