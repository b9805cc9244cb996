/*
 * Base for settings view models that hold one side view model per ear, created by a factory only
 * for connected aids. Reads combine both sides through ArbitrateGet, which yields a value only
 * when every present side agrees. Writes fan the same value out to each present side through
 * ArbitrateSet. Either side may be null, so derived code should reach the sides through
 * SidesNotNull.
 */
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Platform;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public abstract class SettingsViewModel<TImplementation> : INotifyPropertyChanged
        where TImplementation : SettingsViewModel.SideViewModel
    {
        /// <summary>
        /// This constructor passes the factory only the aid and its undo stack.
        /// </summary>
        public SettingsViewModel(HearingAidSet data, SettingsViewModel.UndoStacks undoStacks, Func<HearingAid, SettingsViewModel.UndoStacks.UndoStack, TImplementation> implementationFactory)
        {
            if (implementationFactory == null)
            {
                throw new ArgumentNullException(nameof(implementationFactory));
            }
            // The left side is built before the right, and each side is paired with its own ear's
            // undo stack.
            this.LeftSideViewModel = InstanceIfConnected(data[audEar.Left], undoStacks.LeftStack, implementationFactory);
            this.RightSideViewModel = InstanceIfConnected(data[audEar.Right], undoStacks.RightStack, implementationFactory);
        }

        /// <summary>
        /// This constructor also passes the factory the resolved property group and the root
        /// identifier. A side whose group cannot be resolved stays null.
        /// </summary>
        public SettingsViewModel(HearingAidSet data, string propertyRootIdentifier, SettingsViewModel.UndoStacks undoStacks, Func<HearingAid, TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup, string, SettingsViewModel.UndoStacks.UndoStack, TImplementation> implementationFactory)
        {
            if (implementationFactory == null)
            {
                throw new ArgumentNullException(nameof(implementationFactory));
            }

            LeftSideViewModel = InstanceIfConnected(data[audEar.Left], propertyRootIdentifier, undoStacks.LeftStack, implementationFactory);
            RightSideViewModel = InstanceIfConnected(data[audEar.Right], propertyRootIdentifier, undoStacks.RightStack, implementationFactory);
        }

        /// <summary>
        /// Null arguments throw. A non-connected aid yields null instead of a view model.
        /// </summary>
        private static TImplementation InstanceIfConnected(HearingAid data, SettingsViewModel.UndoStacks.UndoStack undoStack, Func<HearingAid, SettingsViewModel.UndoStacks.UndoStack, TImplementation> implementationFactory)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (undoStack == null)
            {
                throw new ArgumentNullException(nameof(undoStack));
            }

            if (implementationFactory == null)
            {
                throw new ArgumentNullException(nameof(implementationFactory));
            }

            if (data.ConnectionStatus != HAConnection.Connected)
            {
                return null;
            }

            return implementationFactory(data, undoStack);
        }

        private static TImplementation InstanceIfConnected(HearingAid data, string propertyRootIdentifier, SettingsViewModel.UndoStacks.UndoStack undoStack, Func<HearingAid, TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup, string, SettingsViewModel.UndoStacks.UndoStack, TImplementation> implementationFactory)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (undoStack == null)
            {
                throw new ArgumentNullException(nameof(undoStack));
            }

            if (implementationFactory == null)
            {
                throw new ArgumentNullException(nameof(implementationFactory));
            }

            if (data.ConnectionStatus != HAConnection.Connected)
            {
                return null;
            }

            // Starts from the device's whole property tree. A non-empty identifier then narrows it
            // to that child group.
            TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup root = data.EulearDevice.Properties;
            if (!string.IsNullOrEmpty(propertyRootIdentifier))
            {
                root = root[propertyRootIdentifier] as TorreVik.Eulear.EulearApi.PropertyItems.PropertyGroup;
            }

            // The root is null when the identifier names no item or an item that is not a
            // PropertyGroup, because the as cast fails. That side is then left out.
            if (root == null)
            {
                return null;
            }

            return implementationFactory(data, root, propertyRootIdentifier, undoStack);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Takes the member name from a lambda such as () =&gt; Selected. If the body is not a
        /// member access, the name is null, which is announced the same way as
        /// RaiseAllPropertiesChanged.
        /// </summary>
        protected void RaisePropertyChanged<TProp>(System.Linq.Expressions.Expression<Func<TProp>> property) => RaisePropertyChanged((property.Body as System.Linq.Expressions.MemberExpression)?.Member.Name);

        public void RaiseAllPropertiesChanged()
        {
            // A null property name tells INotifyPropertyChanged listeners that every property
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        protected TImplementation LeftSideViewModel { get; set; }
        protected TImplementation RightSideViewModel { get; set; }

        
        /// <summary>
        /// A lazy iterator, re-evaluated on each enumeration, that yields the left side and then
        /// the right, skipping null ones. It yields zero, one or two items.
        /// </summary>
        protected IEnumerable<TImplementation> SidesNotNull
        {
            get
            {
                if (LeftSideViewModel != null)
                {
                    yield return LeftSideViewModel;
                }
                if (RightSideViewModel != null)
                {
                    yield return RightSideViewModel;
                }
            }
        }

        /// <summary>
        /// Distinct collapses agreeing sides into one value, which is returned. For example, if
        /// both sides report Selected as preset P, the result is P. If they report different
        /// presets, or no side exists, the result is default(TResult), which is false for bool and
        /// zero for an enum.
        /// </summary>
        protected TResult ArbitrateGet<TResult>(Func<TImplementation, TResult> Getter)
        {
            var ret =
                SidesNotNull
                    .Select(Getter)
                    .Distinct()
                    .ToArray();

            if (ret.Length == 1)
            {
                return ret[0];
            }

            // this should only ever happen if there aren't any sides (ie all null) due to filtering by connection or
            // if returning bool we have a non-unique response
            return default(TResult);
        }

        /// <summary>
        /// The same value is applied to each present side, left first. No notification is raised
        /// here, so callers raise PropertyChanged themselves.
        /// </summary>
        protected void ArbitrateSet<TResult>(Action<TImplementation, TResult> Setter, TResult value)
        {
            foreach (var side in SidesNotNull)
            {
                Setter(side, value);
            }
        }

        /// <summary>
        /// This is true only when every present side reports true. It is false when no side is
        /// connected or when the sides disagree.
        /// </summary>
        public bool IsAvailable
        {
            get { return this.ArbitrateGet(vm => vm.IsAvailable); }
        }
    }
}
