/*
 * Edits one mapping from a Cubs type to a Revit type, together with its property maps, with each
 * part held as its own child view model. The constructor builds the type and property children
 * from a MapItem. HasChanges, SaveChanges and Revert fan out over this object and its children,
 * and UpdateModel pushes the children's values back into the shared model. AddProperty and
 * RemoveProperty never change Properties in place; they assign a new collection through the
 * tracked setter.
 */
using Newtonsoft.Json.Linq;
using brabedex.Models.Mapper;
using brabedex.ViewModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace brabedex.ViewModels.Mapper
{
    public class MapItemVM : TrackableVM
    {
        public MapItem Model { get; set; }

        private CubsTypeConfigVM fromType;
        public CubsTypeConfigVM FromType { get => fromType; set { SetAndTrack(ref fromType, value); OnPropertyChanged(nameof(FromType)); } }

        private RevitTypeConfigVM toType;
        public RevitTypeConfigVM ToType { get => toType; set { SetAndTrack(ref toType, value); OnPropertyChanged(nameof(ToType)); } }

        private ObservableCollection<PropertyMapVM> properties;
        public ObservableCollection<PropertyMapVM> Properties { get => properties; set { SetAndTrack(ref properties, value); OnPropertyChanged(nameof(Properties)); } }

        public MapItemVM(MapItem mapItem)
        {
            Model = mapItem;
            FromType = new CubsTypeConfigVM(mapItem.FromType);
            ToType = new RevitTypeConfigVM(mapItem.ToType);
            IEnumerable<PropertyMapVM> propertyVMs = mapItem.Properties.Select(p => new PropertyMapVM(p));
            Properties = new ObservableCollection<PropertyMapVM>(propertyVMs);
            // Runs after Properties is assigned, so the initial collection is part of what is
            // accepted.
            AcceptChanges();
        }


        public MapItemVM()
        {
            
        }

        public bool HasChanges()
        {
            // Returns true as soon as any level reports dirty. It throws if the children or
            // Properties are null, as they are after the parameterless constructor.
            if (IsDirty || FromType.IsDirty || ToType.IsDirty || Properties.Any(i => i.IsDirty))
            {
                return true;
            }

            return false;
        }

        public void SaveChanges()
        {
            if (FromType.IsDirty)
                FromType.AcceptChanges();
            if(ToType.IsDirty)
                ToType.AcceptChanges();
            if(IsDirty)
                AcceptChanges();

            foreach (var item in Properties)
            {
                if (item.IsDirty)
                {
                    item.AcceptChanges();
                }
            }
        }

        public MapItem UpdateModel()
        {
           Model.FromType = fromType.UpdateModel();
           Model.ToType = toType.UpdateModel();
           // Builds a new list from each child's updated model and replaces the model's old list,
           // so a property removed from Properties is dropped from the model here.
           Model.Properties = properties.Select(p => p.UpdateModel()).ToList();
           return Model;
        }

        public void Revert()
        {
            if (FromType.IsDirty)
                FromType.RevertChanges();
            if (ToType.IsDirty)
                ToType.RevertChanges();
            if (IsDirty)
                RevertChanges();

            // Runs after this object's own RevertChanges, so it walks whatever collection that
            // call leaves in Properties.
            foreach (var item in Properties)
            {
                if (item.IsDirty)
                {
                    item.RevertChanges();
                }
            }
        }

        public void AddProperty()
        {
            PropertyMap model = PropertyMap.Empty;
            PropertyMapVM newVm = new(model);
            // Copies the current items, appends the new one and assigns a fresh collection. With
            // two items, Properties becomes a new three-item collection set through SetAndTrack.
            List<PropertyMapVM>? updated = [.. Properties];
            updated?.Add(newVm);

            Properties = [.. updated];
        }

        public void RemoveProperty(PropertyMapVM toRemove)
        {
            List<PropertyMapVM>? updated = [.. Properties];
            // Removes the first matching entry. When toRemove is absent or null, nothing is
            // removed, but Properties is still replaced by an equal copy.
            updated.Remove(toRemove);

            Properties = [.. updated];

        }
    }
}
