// Stand-in for the chip vendor's TorreVik.Eulear API (not served): typed access to property items.
using System;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    /// <summary>
    /// Typed views and setters for property items. The As* methods return null for a null item or an item of another
    /// kind; the setters and getters throw for either.
    /// </summary>
    public static class PropertyItemExtensions
    {
        public static bool IsNull(this PropertyItem item) => item == null;

        public static bool IsNotNull(this PropertyItem item) => item != null;

        public static bool AsBoolOrFalseIfNull(this PropertyItem item) => item != null && item.AsBool();

        /// <summary>
        /// True when <paramref name="identifierOrPath"/> names an item below this one; false on a leaf or a null item.
        /// </summary>
        public static bool HasChildPropertyItem(this PropertyItem item, string identifierOrPath) => item?[identifierOrPath] != null;

        public static NumericPropertyItem AsNumeric(this PropertyItem item) => item as NumericPropertyItem;

        public static NumericCollectionPropertyItem AsNumericCollection(this PropertyItem item) => item as NumericCollectionPropertyItem;

        public static PointsPropertyItem AsPoints(this PropertyItem item) => item as PointsPropertyItem;

        public static ChoicePropertyItem AsChoice(this PropertyItem item) => item as ChoicePropertyItem;

        public static BytesPropertyItem AsBytes(this PropertyItem item) => item as BytesPropertyItem;

        public static bool AsBool(this PropertyItem item)
        {
            if (Require<ChoicePropertyItem>(item, "boolean").Value is BooleanChoice choice)
                return choice.Value;
            throw new InvalidOperationException($"The property {item.Identifier} is not a boolean");
        }

        public static void SetBool(this PropertyItem item, bool value) =>
            Require<ChoicePropertyItem>(item, "boolean").SetByChoice(BooleanChoice.From(value));

        public static void SetDecimal(this PropertyItem item, decimal value) => Require<NumericPropertyItem>(item, "numeric").Value = value;

        public static decimal GetDecimal(this PropertyItem item) => Require<NumericPropertyItem>(item, "numeric").Value;

        /// <summary>
        /// The number held by a numeric item; null for a null item.
        /// </summary>
        public static decimal? GetOptionalDecimal(this PropertyItem item) => item == null ? (decimal?)null : item.GetDecimal();

        /// <summary>
        /// Sets the number when the item exists and is numeric; returns whether it did.
        /// </summary>
        public static bool SafeSetDecimal(this PropertyItem item, decimal value)
        {
            if (item is NumericPropertyItem numeric)
            {
                numeric.Value = value;
                return true;
            }
            return false;
        }

        public static void SetById(this PropertyItem item, string choiceIdentifier) => Require<ChoicePropertyItem>(item, "choice").SetById(choiceIdentifier);

        public static void SetByChoice(this PropertyItem item, Choice choice) => Require<ChoicePropertyItem>(item, "choice").SetByChoice(choice);

        private static T Require<T>(PropertyItem item, string kind) where T : PropertyItem
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item), $"No {kind} property item was given");
            return item as T ?? throw new InvalidOperationException($"The property {item.Identifier} is not a {kind} item");
        }
    }
}
