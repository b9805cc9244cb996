/*
 * Wraps one property item, found by its qualified identifier, for the left and right aids, so a
 * view can show and edit each side's value as text. Each side keeps the last serialised value it
 * reported, and RaiseValueChangedIfRequired raises SerialisedValue only when the live value
 * differs from it. The outer model forwards those side changes as LeftData or RightData. When a
 * change came from text typed into InputValue, it adds the old value, the identifier and the side.
 * A side whose root is null or lacks the item is null, and every member checks for that.
 */
using System;
using System.ComponentModel;
using DORRAVEL.Eulear.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems;
using audEar = DORRAVEL.audEar;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public class EulearPropertyViewModel : INotifyPropertyChanged
    {
        public EulearPropertyViewModel(string qualifiedIdentifier, PropertyGroup leftRoot, PropertyGroup rightRoot)
        {
            this.QualifiedIdentifier = qualifiedIdentifier;

            this.LeftData = SideViewModel.Create(qualifiedIdentifier, leftRoot);
            this.RightData = SideViewModel.Create(qualifiedIdentifier, rightRoot);

            this.ChainPropertyChanged(this.LeftData, nameof(LeftData), audEar.Left);
            this.ChainPropertyChanged(this.RightData, nameof(RightData), audEar.Right);
        }

        private void ChainPropertyChanged(SideViewModel sideViewModel, string name, audEar side)
        {
            if (sideViewModel != null)
            {
                sideViewModel.PropertyChanged += (s, e) =>
                {
                    // Only SerialisedValue changes are forwarded; the side's Error notice is not.
                    if (e.PropertyName == nameof(SideViewModel.SerialisedValue))
                    {
                        var sideArgs = e as SidePropertyChangedEventArgs;
                        // A side event carries an old value only when it was raised from
                        // InputValue, so a refresh from outside is forwarded with plain arguments
                        // and no side or identifier.
                        PropertyChanged?.Invoke(this, sideArgs != null ? new EulearPropertyChangedEventArgs(name, sideArgs.OldValue, QualifiedIdentifier, side) : new PropertyChangedEventArgs(name));
                    }
                };
            }
        }

        public SideViewModel LeftData { get; }
        public SideViewModel RightData { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string QualifiedIdentifier { get; }

        /// <summary>
        /// Call this after the underlying items may have changed outside this model, so each
        /// existing side compares and reports.
        /// </summary>
        public void RaiseValueChangedIfRequired()
        {
            if (this.LeftData != null)
            {
                this.LeftData.RaiseValueChangedIfRequired();
            }
            if (this.RightData != null)
            {
                this.RightData.RaiseValueChangedIfRequired();
            }
        }

        public class EulearPropertyChangedEventArgs : PropertyChangedEventArgs
        {
            public EulearPropertyChangedEventArgs(string name, string oldValue, string qualifiedIdentifier, audEar side) : base(name)
            {
                OldValue = oldValue;
                QualifiedIdentifier = qualifiedIdentifier;
                Side = side;
            }

            public string OldValue { get; }
            public string QualifiedIdentifier { get; }
            public audEar Side { get; }
        }

        private class SidePropertyChangedEventArgs : PropertyChangedEventArgs
        {
            public SidePropertyChangedEventArgs(string propertyName, string oldValue) : base(propertyName)
            {
                OldValue = oldValue;
            }

            public string OldValue { get; }
        }

        public class SideViewModel : INotifyPropertyChanged
        {
            private SideViewModel(PropertyItem data)
            {
                if (data.IsNull())
                    throw new ArgumentNullException(nameof(data));
                this.Data = data;
                // The baseline and the edit text both start as the current stored string, so
                // nothing is reported until the stored value actually changes.
                this.PreviousSerialisedValue = this.inputValue = this.SerialisedValue;
            }

            public static SideViewModel Create(string qualifiedIdentifier, PropertyGroup root)
            {
                // Returns null instead of throwing when the root is null or has no item for the
                // identifier.
                var data = root?[qualifiedIdentifier];
                if (data.IsNotNull())
                {
                    return new SideViewModel(data);
                }
                return null;
            }

            private string PreviousSerialisedValue;

            public void RaiseValueChangedIfRequired()
            {
                this.RaiseValueChangedIfRequired(false);
            }

            private void RaiseValueChangedIfRequired(bool isTriggeredInternally)
            {
                var currentSerialisedValue = this.SerialisedValue;
                // A plain string comparison: a write that leaves the serialised text the same
                // raises nothing.
                if (this.PreviousSerialisedValue != currentSerialisedValue)
                {
                    var eventArgs = 
                        isTriggeredInternally? new SidePropertyChangedEventArgs(nameof(SerialisedValue), PreviousSerialisedValue)
                        : new PropertyChangedEventArgs(nameof(SerialisedValue));

                    // The baseline moves before handlers run, so a handler that calls back in sees
                    // no difference and does not raise again.
                    this.PreviousSerialisedValue = currentSerialisedValue;

                    this.PropertyChanged?.Invoke(this, eventArgs);
                }

                // This runs whether or not anything changed, so the edit text is replaced by the
                // stored string, and typed text shows in its stored form afterwards.
                this.inputValue = PreviousSerialisedValue;
            }

            public PropertyItem Data { get; private set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public string SerialisedValue => this.Data.ValueAsString();

            private string inputValue;

            public string InputValue
            {
                get { return inputValue; }
                set
                {
                    // The raw text is kept first, so after a parse error the view still shows what
                    // was typed.
                    this.inputValue = value;
                    this.Error = string.Empty;
                    try
                    {
                        // The text is parsed into a new item and written onto the existing one.
                        // When Data is itself a SerialisedPropertyItem, Data is also replaced by
                        // the new item.
                        var newItem = new SerialisedPropertyItem(this.Data.Identifier, value);
                        newItem.WriteValueToTarget(this.Data);
                        if (this.Data is SerialisedPropertyItem)
                        {
                            this.Data = newItem;
                        }

                        // On success, the change is reported with its old value and the edit text
                        // is reset to the stored string.
                        RaiseValueChangedIfRequired(true);
                    }
                    catch (Exception exc) when (exc is FormatException || exc is ArgumentException)
                    {
                        // Only format and argument errors are caught: the message becomes Error
                        // and no value change is raised. Any other exception leaves the setter.
                        Error = exc.Message;
                    }
                    // Error is announced after every set, whether it was cleared or filled, while
                    // InputValue itself raises no notice.
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Error)));
                }
            }

            public string Error
            {
                get; 
                set;
            }
        }

    }
}
