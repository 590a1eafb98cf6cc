/*
 * Base view model that keeps a baseline of its public read-write properties and reports whether
 * they have drifted from it. Derived setters call SetAndTrack, which swaps nested subscriptions,
 * compares the new value against the baseline and raises notifications. AcceptChanges takes a
 * fresh baseline, recursing into child view models and cloning child collections, and
 * RevertChanges writes that baseline back. Child view models and observable collections are
 * watched through the two nested subscription classes, which re-raise IsDirty on the parent, and
 * Dispose detaches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace brabedex.ViewModels.Mapper
{
    public class TrackableVM : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Baseline per property name, filled by AcceptChanges or, for a name not yet present, by
        /// the first SetAndTrack; RevertChanges restores from it.
        /// </summary>
        private readonly Dictionary<string, object> _originalValues = new();
        /// <summary>
        /// Names whose last tracked value differed from the baseline; AcceptChanges and
        /// RevertChanges empty it.
        /// </summary>
        private readonly HashSet<string> _dirtyProperties = new();
        /// <summary>
        /// At most one subscription per property name, replaced whenever that property's value
        /// changes through SetAndTrack.
        /// </summary>
        private readonly Dictionary<string, IDisposable> _nestedSubscriptions = new();
        
        /// <summary>
        /// Only child view-model subscriptions are asked for their state; collection subscriptions
        /// add nothing here and only raise the notification that makes bindings read this again.
        /// </summary>
        public bool IsDirty => 
            _dirtyProperties.Any() ||
            _nestedSubscriptions.Values.Any(sub => sub is TrackableViewModelSubscription s && s.IsDirty);
        
        /// <summary>
        /// Returns false and raises nothing when the value equals the current one. The old value's
        /// subscription is disposed before the field is overwritten, so the parent stops listening
        /// to a child it no longer holds; then the new value is subscribed and compared to the
        /// baseline.
        /// </summary>
        protected bool SetAndTrack<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;

            UnsubscribeNested(propertyName, field);
            field = value;
            SubscribeNested(propertyName, value);
            TrackChange(propertyName, value);
            OnPropertyChanged(propertyName);
            OnPropertyChanged(nameof(IsDirty));
            return true;
        }

        private void TrackChange<T>(string propertyName, T newValue)
        {
            // With no baseline yet (AcceptChanges not called for this name), the first value set
            // becomes the baseline and is therefore not dirty, even when the baseline is a copy.
            bool isFirst = !_originalValues.ContainsKey(propertyName);
            if (isFirst)
            {
                _originalValues[propertyName] = CloneValue(newValue);
            }

            var original = _originalValues[propertyName];
            // Example: after AcceptChanges stores Name = "A", setting "B" marks Name dirty, and
            // setting "A" again removes it because Equals matches the baseline.
            if (isFirst || Equals(original, newValue))
            {
                _dirtyProperties.Remove(propertyName);
            }
            else
            {
                _dirtyProperties.Add(propertyName);
            }

            OnPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// Snapshots a value for use as a baseline. Child view models are kept by reference, and a
        /// generic sequence is copied into a new List of its element type so later edits to the
        /// source leave the baseline alone; a sequence with no IEnumerable&lt;T&gt;, and every
        /// other value, is stored as is.
        /// </summary>
        private object CloneValue(object value)
        {
            if (value == null) return null;
            if (value is TrackableVM) return value; // child handles its own tracking

            // A JSON value enumerates its children, but is kept whole like a string.
            if (value is IEnumerable enumerable && !(value is string) && !(value is JToken))
            {
                // The element type comes from IEnumerable<T>, so a dictionary copies its pairs.
                var itemType = value.GetType().GetInterfaces()
                    .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))
                    ?.GetGenericArguments()[0];
                if (itemType != null)
                {
                    var listType = typeof(List<>).MakeGenericType(itemType);
                    return Activator.CreateInstance(listType, enumerable);
                }
            }

            return value;
        }
        
        /// <summary>
        /// Creates a new instance of the runtime type, which needs a public parameterless
        /// constructor, and copies each public readable and writable instance property into it.
        /// Values go through the clone's setters, so whatever those setters do also runs on the
        /// clone.
        /// </summary>
        public virtual TrackableVM Clone()
        {
            var type = GetType();
            TrackableVM clone = (TrackableVM)Activator.CreateInstance(type);

            foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
            {
                if (!prop.CanRead || !prop.CanWrite)
                    continue;

                var value = prop.GetValue(this);

                if (value is TrackableVM childVm)
                {
                    // Deep copy nested view models
                    var childClone = childVm.Clone();
                    prop.SetValue(clone, childClone);
                }
                else if (value is IEnumerable<object> enumerable && typeof(INotifyCollectionChanged).IsAssignableFrom(prop.PropertyType))
                {
                    // The IEnumerable<object> test only matches sequences of reference types, and
                    // the element type comes from the declared property type, so only collections
                    // declared with a TrackableVM-derived argument are rebuilt item by item.
                    var itemType = prop.PropertyType.GetGenericArguments().FirstOrDefault();
                    if (itemType != null && typeof(TrackableVM).IsAssignableFrom(itemType))
                    {
                        // In this branch the copy is an ObservableCollection of the declared
                        // element type, whatever concrete collection the source used, and each
                        // item is cloned deeply.
                        var newCollection = (System.Collections.IList)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(itemType));
                        foreach (var item in enumerable)
                        {
                            if (item is TrackableVM trackableItem)
                                newCollection.Add(trackableItem.Clone());
                        }
                        prop.SetValue(clone, newCollection);
                    }
                    else
                    {
                        // fallback: copy the same reference
                        prop.SetValue(clone, value);
                    }
                }
                else
                {
                    // simple value or reference
                    prop.SetValue(clone, value);
                }
            }

            return clone;
        }
        
        /// <summary>
        /// Called with the value just stored. A child view model or an observable collection gets a
        /// subscription whose callback re-raises IsDirty here; any other value, null included,
        /// leaves no entry for the name.
        /// </summary>
        private void SubscribeNested<T>(string propertyName, T value)
        {
            if (value is TrackableVM childVm)
            {
                var subscription = new TrackableViewModelSubscription(childVm, () => OnNestedDirtyChanged(propertyName));
                _nestedSubscriptions[propertyName] = subscription;
            }
            else if (value is INotifyCollectionChanged collection)
            {
                var subscription = new CollectionSubscription(collection, () => OnNestedDirtyChanged(propertyName));
                _nestedSubscriptions[propertyName] = subscription;
            }
            else
            {
                _nestedSubscriptions.Remove(propertyName);
            }
        }

        /// <summary>
        /// Disposing the subscription detaches its event handlers, so a replaced child or
        /// collection no longer notifies this object.
        /// </summary>
        private void UnsubscribeNested<T>(string propertyName, T oldValue)
        {
            if (_nestedSubscriptions.TryGetValue(propertyName, out var sub))
            {
                sub.Dispose();
                _nestedSubscriptions.Remove(propertyName);
            }
        }

        /// <summary>
        /// Nothing is marked dirty here; the parent only re-announces IsDirty, whose getter asks
        /// the child subscriptions directly.
        /// </summary>
        private void OnNestedDirtyChanged(string propertyName)
        {
            OnPropertyChanged(nameof(IsDirty));
        }
        
        /// <summary>
        /// Makes the current state the new baseline; properties without a public setter, such as
        /// IsDirty, are skipped.
        /// </summary>
        public void AcceptChanges()
        {
            _originalValues.Clear();
            foreach (var property in GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                if (!property.CanRead || !property.CanWrite)
                    continue;

                var value = property.GetValue(this);

                if (value is TrackableVM childVm)
                {
                    // The child is accepted first, so its own baseline matches the snapshot taken
                    // of it next.
                    childVm.AcceptChanges();

                    // Always snapshot the clone of the child's current state
                    _originalValues[property.Name] = childVm.Clone();
                }
                else if (value is IList list && value is INotifyCollectionChanged && !(value is JToken))
                {
                    // For child-collections: clone each child
                    var clonedList = CloneCollection(list);
                    // The baseline holds cloned items, so later edits inside the live child view
                    // models do not reach it; when CloneCollection finds no generic argument, the
                    // baseline is null.
                    _originalValues[property.Name] = clonedList;
                }
                else
                {
                    // Plain values and other references are stored as they are, so a mutable
                    // object changed in place still equals its baseline.
                    _originalValues[property.Name] = value;
                }
            }

            _dirtyProperties.Clear();
            OnPropertyChanged(nameof(IsDirty));
        }
        
        /// <summary>
        /// Copies a generic list into a new ObservableCollection of its first generic argument,
        /// cloning items that are view models and sharing the rest; a list type without generic
        /// arguments yields null.
        /// </summary>
        private IList CloneCollection(IList original)
        {
            var itemType = original.GetType().GetGenericArguments().FirstOrDefault();
            if (itemType == null)
                return null;

            var clone = (IList)Activator.CreateInstance(typeof(ObservableCollection<>).MakeGenericType(itemType));

            foreach (var item in original)
            {
                if (item is TrackableVM trackableItem)
                    clone.Add(trackableItem.Clone());
                else
                    clone.Add(item);
            }

            return clone;
        }
        
        /// <summary>
        /// Writes the baseline back onto each property that still exists and is writable, then
        /// clears the dirty set.
        /// </summary>
        public void RevertChanges()
        {
            foreach (var kvp in _originalValues)
            {
                var property = GetType().GetProperty(kvp.Key);
                if (property == null || !property.CanWrite) continue;

                var originalValue = kvp.Value;

                // If current property is a child view model
                var currentValue = property.GetValue(this);
                if (currentValue is TrackableVM childVm && originalValue is TrackableVM)
                {
                    // The child is reverted in place to its own baseline; the stored clone only
                    // confirms that the baseline was a view model and is not swapped in.
                    childVm.RevertChanges();
                }
                else if 
                    // Handle collections (e.g., ObservableCollection<TrackableVM>)
                    (typeof(IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string)
                                                                                 && originalValue is IEnumerable originalCollection && !(originalValue is JToken))
                {
                    // The live collection is refilled rather than replaced, so bindings and this
                    // object's collection subscription stay attached, and the refill raises a
                    // reset plus one add per item. After AcceptChanges the items put back are
                    // clones, not the instances held before. If the current value is not an IList,
                    // nothing is restored.
                    if (property.GetValue(this) is IList currentCollection)
                    {
                        currentCollection.Clear();
                        foreach (var item in originalCollection)
                            currentCollection.Add(item);
                    }
                }
                else
                {
                    // Restore simple value
                    property.SetValue(this, originalValue);
                }

                // Raised for every baseline entry, including those restored in place, so bindings
                // reread each property.
                OnPropertyChanged(kvp.Key);
            }

            _dirtyProperties.Clear();
            OnPropertyChanged(nameof(IsDirty));
        }
        
        /// <summary>
        /// Detaches from children and collections only; the baseline and dirty set stay as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            foreach (var subscription in _nestedSubscriptions.Values)
            {
                subscription.Dispose();
            }

            _nestedSubscriptions.Clear();
        }
        
        /// <summary>
        /// Forwards a child view model's IsDirty notifications to the parent's callback.
        /// </summary>
        private class TrackableViewModelSubscription : IDisposable
        {
            private readonly TrackableVM _vm;
            private readonly Action _onDirtyChanged;

            public TrackableViewModelSubscription(TrackableVM vm, Action onDirtyChanged)
            {
                _vm = vm;
                _onDirtyChanged = onDirtyChanged;

                _vm.PropertyChanged += OnVmPropertyChanged;
            }

            public bool IsDirty => _vm.IsDirty;

            private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Other property notifications are ignored; the child's SetAndTrack raises IsDirty
                // on each accepted set, so edits still reach the parent.
                if (e.PropertyName == nameof(IsDirty))
                {
                    _onDirtyChanged();
                }
            }

            public void Dispose()
            {
                _vm.PropertyChanged -= OnVmPropertyChanged;
            }
        }

        /// <summary>
        /// Watches a collection and each TrackableVM item in it, calling back on any change to the
        /// contents and on any item's IsDirty notification.
        /// </summary>
        private class CollectionSubscription : IDisposable
        {
            private readonly INotifyCollectionChanged _collection;
            private readonly Action _onDirtyChanged;
            /// <summary>
            /// Items currently subscribed to, kept so each is attached once and can be detached on
            /// removal, reset or Dispose.
            /// </summary>
            private readonly List<TrackableVM> _trackedItems = new();

            public CollectionSubscription(INotifyCollectionChanged collection, Action onDirtyChanged)
            {
                _collection = collection;
                _onDirtyChanged = onDirtyChanged;
                _collection.CollectionChanged += OnCollectionChanged;

                // Existing items are picked up only when the collection is enumerable as
                // IEnumerable<object>, which holds for collections of reference types.
                if (_collection is IEnumerable<object> enumerable)
                {
                    foreach (var item in enumerable)
                        TrySubscribeItem(item);
                }
            }

            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // A reset (Clear) carries no old items, so every tracked item is let go and the
                // ones still in the collection are taken up again.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    foreach (var vm in _trackedItems)
                        vm.PropertyChanged -= OnItemPropertyChanged;
                    _trackedItems.Clear();
                    if (_collection is IEnumerable<object> current)
                        foreach (var item in current)
                            TrySubscribeItem(item);
                }

                // For a reset these lists are null, so only the rebuild above applies; for a
                // replace both are filled, and the old item is detached before the new one is
                // attached.
                if (e.OldItems != null)
                {
                    foreach (var item in e.OldItems)
                        TryUnsubscribeItem(item);
                }

                if (e.NewItems != null)
                {
                    foreach (var item in e.NewItems)
                        TrySubscribeItem(item);
                }

                // Called after every change, including moves, which leave the subscriptions as
                // they were.
                _onDirtyChanged();
            }

            private void TrySubscribeItem(object item)
            {
                // The Contains check keeps an item that appears more than once from being attached
                // twice.
                if (item is TrackableVM vm && !_trackedItems.Contains(vm))
                {
                    vm.PropertyChanged += OnItemPropertyChanged;
                    _trackedItems.Add(vm);
                }
            }

            private void TryUnsubscribeItem(object item)
            {
                if (item is TrackableVM vm && _trackedItems.Contains(vm))
                {
                    vm.PropertyChanged -= OnItemPropertyChanged;
                    _trackedItems.Remove(vm);
                }
            }
            private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IsDirty))
                {
                    _onDirtyChanged();
                }
            }
            public void Dispose()
            {
                _collection.CollectionChanged -= OnCollectionChanged;
                foreach (var vm in _trackedItems)
                    vm.PropertyChanged -= OnItemPropertyChanged;
                _trackedItems.Clear();
            }
        }
    }
}
