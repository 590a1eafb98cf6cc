/*
 * Wraps a CubsTypeConfig model for editing. The constructor copies Nature, Type and ProductType
 * into backing fields, and each setter passes changes through SetAndTrack and raises a
 * property-changed notification. UpdateModel writes the fields back onto the same Model instance
 * and returns it.
 */
using System;
using brabedex.Models.Mapper;

namespace brabedex.ViewModels.Mapper
{
    public class CubsTypeConfigVM : TrackableVM
    {
        private string nature;
        private string type;
        private string productType;

        public CubsTypeConfig Model { get; set; }

        public string Nature
        {
            get => nature;
            set
            {
                SetAndTrack(ref nature, value);
                OnPropertyChanged(nameof(Nature));

            }
        }

        public string Type
        {
            get => type;
            set
            {
                SetAndTrack(ref type, value);
                OnPropertyChanged(nameof(Type));
            }
        }

        public string ProductType
        {
            get => productType;
            set
            {
                SetAndTrack(ref productType, value);
                OnPropertyChanged(nameof(ProductType));

            }
        }
        public CubsTypeConfigVM(CubsTypeConfig model)
        {
            Model = model;
            nature = model.Nature;
            type = model.Type;
            productType = model.ProductType;
            // The fields are assigned directly instead of through the setters, so no tracking or
            // notification happens before AcceptChanges runs.
            AcceptChanges();
        }

        /// <summary>
        /// Model stays null here, so it must be assigned before UpdateModel is called.
        /// </summary>
        public CubsTypeConfigVM() { }
        public CubsTypeConfig UpdateModel()
        {
            Model.ProductType = productType;
            Model.Type = type;
            Model.Nature = nature;
            return Model;
        }
    }
}
