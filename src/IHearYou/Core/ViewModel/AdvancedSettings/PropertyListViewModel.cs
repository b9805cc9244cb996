/*
 * Builds a searchable list of property view models that covers the union of both ears' property
 * trees. Each property change is recorded on the matching side's undo stack and re-announced
 * through MemberChanged. Setting SearchTerm rebuilds SearchResults as a case-insensitive substring
 * match on qualified identifiers. RaiseValueChangedIfRequired then polls only those search
 * results, stopping at the first one that reports a change.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Core.DataModel;
using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.PropertyItemIds.WNR;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public class PropertyListViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<EulearPropertyViewModel> SearchResults { get; private set; }
            = new ObservableCollection<EulearPropertyViewModel>();

        public PropertyListViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks) :
            this(data,
                propertyRootIdentifier,
                undoStacks,
                propertyFilter: null)
        {
        }

        /// <summary>
        /// Backing field for SearchTerm; it starts empty, so SearchResults starts empty.
        /// </summary>
        private string searchTerm = string.Empty;
        /// <summary>
        /// A non-null propertyFilter is passed to Flatten, which limits which leaf properties get
        /// view models.
        /// </summary>
        public PropertyListViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks, Func<string, PropertyItem, bool> propertyFilter)
        {
            Func<PropertyGroup, IEnumerable<KeyValuePair<string, PropertyItem>>> flatten;
            if (propertyFilter == null)
            {
                flatten = g => g.Flatten();
            }
            else
            {
                flatten = g => g.Flatten(propertyFilter);
            }

            // For each ear, this resolves the property group under propertyRootIdentifier. When
            // there is no device, no such child, or the child is not a PropertyGroup, it falls
            // back to an empty group. Both sides therefore always have a group to pass on.
            var properties =
                AudEarEnumerables.BothEars
                    .ToDictionary(
                        side => side,
                        side =>
                        {
                            var group = data[side].EulearDevice?.Properties;
                            if (!string.IsNullOrEmpty(propertyRootIdentifier))
                            {
                                group = group?[propertyRootIdentifier] as PropertyGroup;
                            }

                            if (group.IsNull())
                            {
                                group = new PropertyGroup("empty");
                            }

                            return group;
                        });


            // The union of flattened keys from both sides, with duplicates removed. A property
            // present on only one ear still gets exactly one view model.
            var allProperties =
                properties
                    .Values
                    .SelectMany(flatten)
                    .Select(kv => kv.Key)
                    .Distinct();

            // Materialised with ToList so the same instances are enumerated every time. A deferred
            // query would build fresh view models on each pass, and those would not carry the
            // handlers attached below.
            PropertyList = allProperties
                .Select(k => new EulearPropertyViewModel(k, properties[audEar.Left], properties[audEar.Right]))
                .ToList();

            foreach (EulearPropertyViewModel p in PropertyList)
            {
                p.PropertyChanged += PassThroughPropertyChanged;
            }

            UndoStacks = undoStacks;
            // A trailing dot is added only when a root is given, so prefixing yields a full path.
            // For example, root "A" plus qualified identifier "B.C" gives "A.B.C", while an empty
            // root leaves "B.C" unchanged.
            PropertyRootIdentifier = propertyRootIdentifier + (string.IsNullOrEmpty(propertyRootIdentifier) ? "" : ".");
        }

        private readonly SettingsViewModel.UndoStacks UndoStacks;
        private readonly string PropertyRootIdentifier;

        private IEnumerable<EulearPropertyViewModel> PropertyList { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler MemberChanged;

        /// <summary>
        /// Only EulearPropertyChangedEventArgs carry a side and an old value. Those events push an
        /// undo entry of full path and prior value onto that ear's stack. Every event, of any type,
        /// raises MemberChanged rather than PropertyChanged.
        /// </summary>
        private void PassThroughPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args is EulearPropertyViewModel.EulearPropertyChangedEventArgs eulearArgs)
            {
                UndoStacks[eulearArgs.Side].Add(
                    new SerialisedPropertyItem(
                        PropertyRootIdentifier + eulearArgs.QualifiedIdentifier,
                        eulearArgs.OldValue));
            }

            MemberChanged?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseValueChangedIfRequired()
        {
            // any event can be raised out of this method if any of the viewModels in our SearchResults notifies
            // us of a change.. but it can raise change events multiple times if the return value was already
            // true - so we want to register and unregister the EventHandler we added so we only iterate over the
            // set of viewModels exactly once and break as soon as we can (if a change has been detected)
            bool anyMemberChanged = false;
            // The lambda captures the local flag. Any MemberChanged raised synchronously by a view
            // model during the loop sets it.
            EventHandler handler = new EventHandler((object sender, EventArgs e) => { anyMemberChanged = true; });
            MemberChanged += handler;
            foreach (EulearPropertyViewModel viewModel in SearchResults)
            {
                viewModel.RaiseValueChangedIfRequired();

                // stop signalling we can raise PropertyChange, once the first registered sender says we can
                if (anyMemberChanged)
                {
                    break;
                }
            }
            // Detached here so later MemberChanged events do not keep writing to this call's local
            // flag.
            MemberChanged -= handler;
        }

        /// <summary>
        /// Each set replaces the SearchResults instance rather than clearing it, so binders must
        /// react to the SearchResults notification. Setting the same term again still rebuilds the
        /// collection and raises both events.
        /// </summary>
        public string SearchTerm
        {
            get { return searchTerm; }
            set
            {
                searchTerm = value;
                if (string.IsNullOrEmpty(searchTerm))
                {
                    SearchResults = new ObservableCollection<EulearPropertyViewModel>();
                }
                else
                {
                    // The match is culture-invariant, case-insensitive and substring-based. For
                    // example, "wnr" matches "X.WNR.Level".
                    SearchResults = new ObservableCollection<EulearPropertyViewModel>(PropertyList.Where(p => System.Globalization.CultureInfo.InvariantCulture.CompareInfo.IndexOf(p.QualifiedIdentifier, SearchTerm, System.Globalization.CompareOptions.IgnoreCase) >= 0));
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchTerm)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchResults)));
            }
        }
    }
}
