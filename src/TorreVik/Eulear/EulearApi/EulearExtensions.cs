/*
 * Extension helpers for hearing-aid connections and property items. GetPlatform maps a
 * connection's runtime class to a platform value. SetValue copies one property item's value into
 * another. Serialised items write themselves, and database-serialised items are converted by a
 * private overload. Any other value must have exactly the target's type and is copied by kind,
 * with collections copied element by element in place. ApplyAllValuesIntoGroup writes string
 * values into a property group by qualified identifier and reports the unmatched keys on each
 * side.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DORRAVEL.Eulear.PropertyItems;

using TorreVik.Eulear.EulearApi.PropertyItems;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

using DORRAVEL.IHearYou.Backup;


namespace TorreVik.Eulear.EulearApi
{
    public static class EulearExtensions
    {
        /// <summary>
        /// The tests run in the order shown, so a class deriving from more than one checked type
        /// resolves to the first match; a connection of any other class, or null, throws
        /// InvalidOperationException.
        /// </summary>
        public static HearingAidPlatform GetPlatform(this Connection c)
        {
            if (c is VoyageurConnection)
            {
                return HearingAidPlatform.Voyageur;
            }
            else if (c is WolverineConnection)
            {
                return HearingAidPlatform.Wolverine;
            }
            else if (c is EzairoConnection)
            {
                return HearingAidPlatform.Ezairo;
            }
            else
                throw new InvalidOperationException("Could not determine the platform of this connection");
        }

        /// <summary>
        /// Populate the value of one property directly into another.
        /// </summary>
        /// <param name="target"></param>
        /// <param name="value"></param>
        public static void SetValue(this PropertyItem target, PropertyItem value)
        {
            // Both serialised kinds are tested before the exact-type check, so they can fill a
            // target of a different class, with any conversion left to the item or to the private
            // overload.
            if (value is DORRAVEL.Eulear.PropertyItems.SerialisedPropertyItem)
            {
                // ask the serialised item to write its value to the target
                (value as DORRAVEL.Eulear.PropertyItems.SerialisedPropertyItem).WriteValueToTarget(target);
            }
            else if (value is DatabaseSerialisedPropertyItem)
            {
                // The argument's static type is DatabaseSerialisedPropertyItem, so overload
                // resolution picks the private SetValue below rather than recursing into this
                // method.
                SetValue(target, value as DatabaseSerialisedPropertyItem);
            }
            else
            {
                // try and borrow value without conversion
                if (!target.GetType().Equals(value.GetType()))
                    throw new ArgumentException("Property value is not of the same type as the target");

                // The exact-type check makes each as-cast of value succeed whenever the matching
                // target test does; a same-type pair of an unlisted kind ends in
                // NotImplementedException.
                if (target is BytesPropertyItem)
                {
                    SetBytesCollectionValues(target as BytesPropertyItem, value as BytesPropertyItem);
                }
                else if (target is NumericCollectionPropertyItem)
                {
                    SetDecimalCollectionValues(target as NumericCollectionPropertyItem, value as NumericCollectionPropertyItem);
                }
                else if (target is PointsPropertyItem)
                {
                    SetPoint2DCollectionValues(target as PointsPropertyItem, value as PointsPropertyItem);
                }
                else if (target is ChoicePropertyItem)
                {
                    target.SetByChoice(value.AsChoice().Value);
                }
                else if (target is NumericPropertyItem)
                {
                    target.SetDecimal(value.AsNumeric().Value);
                }
                else
                    throw new NotImplementedException(string.Format("Setting property values for type {0} is not implemented", target.GetType()));
            }
        }

        private static void SetValue(PropertyItem target, DatabaseSerialisedPropertyItem value)
        {
            if (target is NumericPropertyItem)
            {
                target.SetDecimal(value.SerialisedValue);
            }
            else if (target is ChoicePropertyItem)
            {
                try
                {
                    // The target's current choice decides the conversion: a BooleanChoice is
                    // written through SetBool, and anything else is converted to a choice.
                    if (target.AsChoice().Value is BooleanChoice)
                    {
                        target.SetBool(value.GetValueAsBool());
                    }
                    else
                    {
                        target.SetByChoice(value.GetValueAsChoice());
                    }
                }
                catch (Exception e)
                {
                    // A failure in either conversion is rethrown with the serialised value and
                    // qualified identifier, keeping the original as the inner exception.
                    throw new InvalidOperationException(
                    string.Format("Cannot set value {0} in to property {1}",
                                    value.SerialisedValue, value.QualifiedIdentifier)
                                    , e);
                }
            }
            else
                throw new InvalidOperationException(
                    string.Format("Cannot set value {0} in to property {1}",
                                    value.SerialisedValue, value.QualifiedIdentifier));
        }

        static void SetDecimalCollectionValues(NumericCollectionPropertyItem target, NumericCollectionPropertyItem value)
        {
            Collection<decimal> t = target.Values;
            Collection<decimal> v = value.Values;
            // Lengths are compared before anything is written, so a mismatch throws with the
            // target unchanged; for example, a three-element target given four values throws and
            // no element changes. The target collection is updated in place, not replaced.
            if (t.Count != v.Count)
                throw new ArgumentException("Target collection does not have the same length as the new collection");

            for (int i = 0; i < v.Count; ++i)
            {
                t[i] = v[i];
            }
        }

        static void SetBytesCollectionValues(BytesPropertyItem target, BytesPropertyItem value)
        {
            Collection<byte> t = target.Values;
            Collection<byte> v = value.Values;
            if (t.Count != v.Count)
                throw new ArgumentException("Target collection does not have the same length as the new collection");

            for (int i = 0; i < v.Count; ++i)
            {
                t[i] = v[i];
            }
        }

        /// <summary>
        /// Same element-wise rule as the other collection copies, but this item exposes its points
        /// through Value rather than Values.
        /// </summary>
        static void SetPoint2DCollectionValues(PointsPropertyItem target, PointsPropertyItem value)
        {
            Collection<Point2D> t = target.Value;
            Collection<Point2D> v = value.Value;
            if (t.Count != v.Count)
                throw new ArgumentException("Target collection does not have the same length as the new collection");

            for (int i = 0; i < v.Count; ++i)
            {
                t[i] = v[i];
            }
        }

        /// <summary>
        /// Apply an enumeration of values (being qualified property identifier => string value 
        /// pairs) onto a target property hierarchy.
        /// </summary>
        /// <param name="values">Collection of values to apply</param>
        /// <param name="target">Target property hierarchy for values</param>
        /// <param name="valuesWithoutTarget">Any unutilised values that do not map directly onto a target property</param>
        /// <param name="targetsWithoutValue">Any target properties that are not able to be initialised by the provided values</param>
        public static void ApplyAllValuesIntoGroup(
            this IEnumerable<KeyValuePair<string, string>> values, PropertyGroup target,
            out ISet<string> valuesWithoutTarget, out ISet<String> targetsWithoutValue)
        {
            // flatten the target into key-value pairs and use the keys to collect a set of properties 
            // that do *not* have a value
            targetsWithoutValue = new HashSet<string>(target.Flatten().Select(kv => kv.Key));
            // Starts empty and gathers keys of incoming values whose lookup in the group yields an
            // item for which IsNull is true.
            valuesWithoutTarget = new HashSet<string>();

            // For example, with flattened keys A, B and C and values for A and for an X whose
            // lookup IsNull reports, X ends in valuesWithoutTarget and B and C stay in
            // targetsWithoutValue.
            foreach (var v in values)
            {
                PropertyItem prop = target[v.Key];
                // remove applicable identifiers from the properties that don't have a value
                if (prop.IsNull())
                    valuesWithoutTarget.Add(v.Key);
                else
                {
                    // A duplicate key is simply written again, and the second Remove of that key
                    // has no effect.
                    DORRAVEL.Eulear.PropertyItems.SerialisedPropertyItem.WriteValueToTarget(prop, v.Value);
                    targetsWithoutValue.Remove(v.Key);
                }
            }
        }
    }
}
