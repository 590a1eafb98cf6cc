/*
 * Keeps a set of changed property names; IsUpdated is true while it is non-empty, and ResetDirty
 * empties it and raises a change notification for IsUpdated.
 */
using brabedex.ViewModels;
using System.Collections.Generic;

namespace brabedex.Utils
{
    public class TrackableObject : BaseViewModel
    {
        private readonly HashSet<string> _changedProperties = [];

        public bool IsUpdated => _changedProperties.Count > 0;
        public IReadOnlyCollection<string> ChangedProperties => _changedProperties;

        public void ResetDirty()
        {
            _changedProperties.Clear();
            OnPropertyChanged(nameof(IsUpdated));
        }
    }
}
