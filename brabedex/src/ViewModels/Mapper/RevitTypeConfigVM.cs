/*
 * Holds the Revit category chosen for one mapping and writes it back into its RevitTypeConfig
 * model through UpdateModel.
 */
using brabedex.Models.Mapper;

namespace brabedex.ViewModels.Mapper
{
    public class RevitTypeConfigVM : TrackableVM
    {
        public RevitTypeConfig Model { get; set; }

        private string revitCategory;
        public string RevitCategory { get => revitCategory; set { SetAndTrack(ref revitCategory, value); OnPropertyChanged(nameof(RevitCategory)); } }

        public RevitTypeConfigVM(RevitTypeConfig model)
        {
            Model = model;
            // Assigns the backing field rather than RevitCategory, so neither SetAndTrack nor
            // OnPropertyChanged runs for the loaded value.
            revitCategory = model.RevitCategory;
            AcceptChanges();
        }

        public RevitTypeConfigVM()
        {
                
        }


        public RevitTypeConfig UpdateModel()
        {
            Model.RevitCategory = revitCategory;
            return Model;
        }
    }
}
