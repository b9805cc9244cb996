/*
 * Keeps per-ear undo records for settings edits and the base class for per-side settings view
 * models. UndoStacks pairs one stack with each ear; a SideViewModel is bound to one of those
 * stacks and, before writing any property under its data root, pushes that property's prior value
 * there. A stack holds at most one record per identifier, so it keeps the value captured at the
 * first change after the last Clear.
 */
using DORRAVEL.Eulear.PropertyItems;
using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.InfoPredict.Defaults;
using DORRAVEL.InfoPredict.Platform;
using TorreVik.Eulear.EulearApi.PropertyItems;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DORRAVEL.IHearYou.Core.ViewModel.AdvancedSettings
{
    public static class SettingsViewModel
    {
        public class UndoStacks
        {
            public UndoStack LeftStack { get; } = new UndoStack();
            public UndoStack RightStack { get; } = new UndoStack();

            /// <summary>
            /// Only Left selects LeftStack; every other value, Right included, returns RightStack.
            /// </summary>
            public UndoStack this[audEar side]
                => side == audEar.Left ? LeftStack : RightStack;

            public class UndoStack : IEnumerable<SerialisedPropertyItem>
            {
                /// <summary>
                /// Holds the records in push order, while contents mirrors their identifiers so a
                /// duplicate is found without scanning the stack.
                /// </summary>
                private Stack<SerialisedPropertyItem> inner = new Stack<SerialisedPropertyItem>();
                private HashSet<string> contents = new HashSet<string>();

                /// <summary>
                /// Only the first item for a QualifiedIdentifier is kept; a later item with the
                /// same identifier is dropped, so the stack retains the earliest captured value.
                /// Both collections change under the same lock so they stay in step.
                /// </summary>
                public void Add(SerialisedPropertyItem item)
                {
                    lock (contents)
                    {
                        if (contents.Add(item.QualifiedIdentifier))
                            inner.Push(item);
                    }
                }

                /// <summary>
                /// Empties both collections under the lock, after which any identifier can be
                /// recorded again.
                /// </summary>
                public void Clear()
                {
                    lock (contents)
                    {
                        contents.Clear();
                        inner.Clear();
                    }
                }

                /// <summary>
                /// Enumerates the inner stack directly, newest record first, and without taking the
                /// lock.
                /// </summary>
                public IEnumerator<SerialisedPropertyItem> GetEnumerator()
                    => inner.GetEnumerator();

                IEnumerator IEnumerable.GetEnumerator()
                    => GetEnumerator();
            }
        }

        /// <summary>
        /// Base for a view model bound to one hearing aid, one property group and that side's undo
        /// stack.
        /// </summary>
        public abstract class SideViewModel
        {
            internal readonly HearingAid Aid;
            protected readonly EulearDefaults Defaults;

            private readonly string DataRootIdentifier;
            private readonly UndoStacks.UndoStack UndoStack;

            protected readonly PropertyGroup DataRoot;

            /// <summary>
            /// aid and undoStack must not be null, while dataRoot may be, which makes IsAvailable
            /// false. A non-empty dataRootIdentifier gets a trailing dot, e.g. "Root" becomes
            /// "Root.", and null or empty gives no prefix.
            /// </summary>
            public SideViewModel(HearingAid aid, PropertyGroup dataRoot, string dataRootIdentifier, UndoStacks.UndoStack undoStack)
            {
                if (undoStack == null)
                    throw new ArgumentNullException(nameof(undoStack));

                Aid = aid ?? throw new ArgumentNullException(nameof(aid));
                // Defaults is read once here, whereas Model reads Aid.PlatformModel again on every
                // access.
                Defaults = Aid.DefaultProperties;

                DataRoot = dataRoot;

                UndoStack = undoStack;
                DataRootIdentifier = string.IsNullOrEmpty(dataRootIdentifier) ? string.Empty : dataRootIdentifier + ".";
            }

            protected Model Model
                => Aid.PlatformModel;


            /// <summary>
            /// Records first, then writes: the undo entry stores the current value as a string
            /// under the prefixed identifier, e.g. prefix "Root." with "X" gives "Root.X", before
            /// setter changes the item. If the looked-up item fails IsNotNull, nothing is recorded
            /// or written.
            /// </summary>
            public void SetProperty(string qualifiedIdentifier, Action<PropertyItem> setter)
            {
                var prop = DataRoot[qualifiedIdentifier];
                if (prop.IsNotNull())
                {
                    UndoStack.Add(new SerialisedPropertyItem(DataRootIdentifier + qualifiedIdentifier, prop.ValueAsString()));
                    setter.Invoke(prop);
                }
            }

            /// <summary>
            /// Applies a serialised item by passing its own write method as the setter, so the
            /// change is recorded like any other.
            /// </summary>
            private void SetProperty(SerialisedPropertyItem value)
            {
                SetProperty(value.QualifiedIdentifier, value.WriteValueToTarget);
            }

            /// <summary>
            /// Same record-then-write order, writing the pair's string value through
            /// SerialisedPropertyItem.WriteValueToTarget.
            /// </summary>
            public void SetProperty(KeyValuePair<string, string> keyValue)
            {
                var prop = DataRoot[keyValue.Key];
                if (prop.IsNotNull())
                {
                    UndoStack.Add(new SerialisedPropertyItem(DataRootIdentifier + keyValue.Key, prop.ValueAsString()));
                    SerialisedPropertyItem.WriteValueToTarget(prop, keyValue.Value);
                }
            }

            /// <summary>
            /// Unlike SetProperty, this hands over the looked-up item with no check, so getter must
            /// cope with a missing item.
            /// </summary>
            public T GetPropertyValue<T>(string qualifiedIdentifier, Func<PropertyItem, T> getter)
            {
                return getter.Invoke(DataRoot[qualifiedIdentifier]);
            }

            /// <summary>
            /// Hands the whole data root to getter, null included.
            /// </summary>
            public T GetPropertyValue<T>(Func<PropertyGroup, T> getter)
            {
                return getter.Invoke(DataRoot);
            }

            /// <summary>
            /// Virtual, so derived classes can add conditions; the base tests only the data root.
            /// </summary>
            public virtual bool IsAvailable
                => DataRoot.IsNotNull();
        }
    }
}
