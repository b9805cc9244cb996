// Stand-in for the chip vendor's TorreVik.Eulear API (not served): property items and groups, the tree a device's
// properties and actions are made of, with their text form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using TorreVik.Eulear.EulearApi.PropertyItems.Choices;
using TorreVik.Eulear.Utilities;

namespace TorreVik.Eulear.EulearApi.PropertyItems
{
    /// <summary>
    /// A node of a property tree: a group, or a leaf holding a value. Identifiers never contain a dot, because dotted
    /// paths join identifiers. Items compare by reference.
    /// </summary>
    public abstract class PropertyItem
    {
        protected PropertyItem(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
                throw new ArgumentException("A property item needs an identifier", nameof(identifier));
            if (identifier.IndexOf('.') >= 0)
                throw new ArgumentException($"The identifier \"{identifier}\" contains a dot", nameof(identifier));
            Identifier = identifier;
        }

        public string Identifier { get; }

        /// <summary>
        /// A child or a dotted path below this item; a leaf has none, so it always gives null.
        /// </summary>
        public virtual PropertyItem this[string identifierOrPath] => null;

        /// <summary>
        /// A deep copy of the same runtime type and identifier.
        /// </summary>
        public abstract PropertyItem Clone();

        /// <summary>
        /// The value in its text form, which <see cref="ParseValue"/> reads back.
        /// </summary>
        public abstract string ValueAsString();

        /// <summary>
        /// Sets the value from its text form; bad text throws FormatException or ArgumentException and changes nothing.
        /// </summary>
        internal abstract void ParseValue(string text);

        /// <summary>
        /// Copies the value of an item of the same kind, keeping this item's own collections.
        /// </summary>
        internal abstract void CopyValueFrom(PropertyItem source);

        public override string ToString() => Identifier;

        internal static decimal ParseDecimal(string text)
        {
            if (text == null)
                throw new FormatException("No number was given");
            var trimmed = text.Trim();
            if (decimal.TryParse(trimmed, NumberStyles.Float, CultureInfo.CurrentCulture, out var value) ||
                decimal.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            throw new FormatException($"\"{text}\" is not a number");
        }

        internal T SourceOfSameKind<T>(PropertyItem source) where T : PropertyItem
        {
            if (source is T typed)
                return typed;
            throw new ArgumentException($"Cannot copy a {source?.GetType().Name ?? "null"} into the {GetType().Name} {Identifier}");
        }
    }

    /// <summary>
    /// A group of child items. The children given to the constructor are kept as they are (not copied), in order, so
    /// one item may belong to several groups.
    /// </summary>
    public class PropertyGroup : PropertyItem, IEnumerable<PropertyItem>
    {
        private readonly IReadOnlyList<PropertyItem> children;
        private readonly Dictionary<string, PropertyItem> childrenById = new Dictionary<string, PropertyItem>(StringComparer.Ordinal);

        public PropertyGroup(string identifier)
            : this(identifier, Enumerable.Empty<PropertyItem>())
        {
        }

        public PropertyGroup(string identifier, IEnumerable<PropertyItem> children)
            : base(identifier)
        {
            if (children == null)
                throw new ArgumentNullException(nameof(children));
            this.children = children.ToList().AsReadOnly();
            foreach (var child in this.children)
            {
                if (child == null)
                    throw new ArgumentException("A group cannot hold a null child", nameof(children));
                // The first child of a name wins, as a lookup would find it first.
                if (!childrenById.ContainsKey(child.Identifier))
                    childrenById.Add(child.Identifier, child);
            }
        }

        /// <summary>
        /// The direct child named by a single identifier, or the item at a dotted path relative to this group; null for
        /// a null key, an unknown child, or a path that is missing or runs through a leaf.
        /// </summary>
        public override PropertyItem this[string identifierOrPath]
        {
            get
            {
                if (identifierOrPath == null)
                    return null;
                PropertyItem current = this;
                foreach (var segment in identifierOrPath.Split('.'))
                {
                    if (!(current is PropertyGroup group) || !group.childrenById.TryGetValue(segment, out current))
                        return null;
                }
                return current;
            }
        }

        /// <summary>
        /// Every leaf below this group, depth-first in child order, keyed by its dotted path relative to this group.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PropertyItem>> Flatten() => Flatten(string.Empty);

        /// <summary>
        /// As <see cref="Flatten()"/>, with each key prefixed by <paramref name="rootPrefix"/> and a dot, unless the
        /// prefix is empty.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(string rootPrefix)
        {
            foreach (var child in children)
            {
                var key = string.IsNullOrEmpty(rootPrefix) ? child.Identifier : rootPrefix + "." + child.Identifier;
                if (child is PropertyGroup group)
                {
                    foreach (var leaf in group.Flatten(key))
                        yield return leaf;
                }
                else
                {
                    yield return new KeyValuePair<string, PropertyItem>(key, child);
                }
            }
        }

        /// <summary>
        /// As <see cref="Flatten()"/>, keeping the leaves for which <paramref name="filter"/> is true.
        /// </summary>
        public IEnumerable<KeyValuePair<string, PropertyItem>> Flatten(Func<string, PropertyItem, bool> filter)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));
            return Flatten().Where(kv => filter(kv.Key, kv.Value));
        }

        public IEnumerator<PropertyItem> GetEnumerator() => children.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override PropertyItem Clone() => new PropertyGroup(Identifier, children.Select(c => c.Clone()));

        public override string ValueAsString() => throw new InvalidOperationException($"The group {Identifier} has no value of its own");

        internal override void ParseValue(string text) => throw new ArgumentException($"The group {Identifier} cannot take a value");

        /// <summary>
        /// Copies the values of the source's leaves into the leaves of the same paths here.
        /// </summary>
        internal override void CopyValueFrom(PropertyItem source)
        {
            foreach (var sourceChild in SourceOfSameKind<PropertyGroup>(source))
            {
                var target = this[sourceChild.Identifier];
                if (target == null)
                    throw new ArgumentException($"The group {Identifier} has no child {sourceChild.Identifier}");
                target.CopyValueFrom(sourceChild);
            }
        }
    }

    /// <summary>
    /// A number. Text form: the decimal in the current culture.
    /// </summary>
    public class NumericPropertyItem : PropertyItem
    {
        public NumericPropertyItem(string identifier, decimal value = 0m)
            : base(identifier)
        {
            Value = value;
        }

        public decimal Value { get; set; }

        public override PropertyItem Clone() => new NumericPropertyItem(Identifier, Value);

        public override string ValueAsString() => Value.ToString(CultureInfo.CurrentCulture);

        internal override void ParseValue(string text) => Value = ParseDecimal(text);

        internal override void CopyValueFrom(PropertyItem source) => Value = SourceOfSameKind<NumericPropertyItem>(source).Value;
    }

    /// <summary>
    /// A list of numbers. Text form: the numbers separated by ';'.
    /// </summary>
    public class NumericCollectionPropertyItem : PropertyItem
    {
        public NumericCollectionPropertyItem(string identifier, IEnumerable<decimal> values)
            : base(identifier)
        {
            Values = new Collection<decimal>((values ?? Enumerable.Empty<decimal>()).ToList());
        }

        /// <summary>
        /// The item's own collection; changes to it are changes to the item.
        /// </summary>
        public Collection<decimal> Values { get; }

        public override PropertyItem Clone() => new NumericCollectionPropertyItem(Identifier, Values);

        public override string ValueAsString() => string.Join(";", Values.Select(v => v.ToString(CultureInfo.CurrentCulture)));

        internal override void ParseValue(string text)
        {
            var parsed = string.IsNullOrWhiteSpace(text) ? new List<decimal>() : text.Split(';').Select(ParseDecimal).ToList();
            Replace(parsed);
        }

        internal override void CopyValueFrom(PropertyItem source) => Replace(SourceOfSameKind<NumericCollectionPropertyItem>(source).Values.ToList());

        private void Replace(IEnumerable<decimal> values)
        {
            Values.Clear();
            foreach (var value in values)
                Values.Add(value);
        }
    }

    /// <summary>
    /// A list of points (X is a frequency or an index). Text form: "x:y" pairs separated by ';'.
    /// </summary>
    public class PointsPropertyItem : PropertyItem
    {
        public PointsPropertyItem(string identifier, PointCollection value)
            : base(identifier)
        {
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// The collection given to the constructor; changes to it are changes to the item.
        /// </summary>
        public PointCollection Value { get; }

        public override PropertyItem Clone()
        {
            var copy = new PointCollection();
            copy.AddRange(Value.Select(p => new Point2D(p.X, p.Y)));
            return new PointsPropertyItem(Identifier, copy);
        }

        public override string ValueAsString() =>
            string.Join(";", Value.Select(p => p.X.ToString(CultureInfo.CurrentCulture) + ":" + p.Y.ToString(CultureInfo.CurrentCulture)));

        internal override void ParseValue(string text)
        {
            var parsed = new List<Point2D>();
            if (!string.IsNullOrWhiteSpace(text))
            {
                foreach (var pair in text.Split(';'))
                {
                    var parts = pair.Split(':');
                    if (parts.Length != 2)
                        throw new FormatException($"\"{pair}\" is not a point of the form x:y");
                    parsed.Add(new Point2D(ParseDecimal(parts[0]), ParseDecimal(parts[1])));
                }
            }
            Replace(parsed);
        }

        internal override void CopyValueFrom(PropertyItem source) =>
            Replace(SourceOfSameKind<PointsPropertyItem>(source).Value.Select(p => new Point2D(p.X, p.Y)).ToList());

        private void Replace(IEnumerable<Point2D> points)
        {
            Value.Clear();
            Value.AddRange(points);
        }
    }

    /// <summary>
    /// One of a fixed set of choices; a boolean item offers <see cref="BooleanChoice.False"/> and
    /// <see cref="BooleanChoice.True"/>. Text form: the choice identifier (a boolean item also reads 0/1 and any case).
    /// </summary>
    public class ChoicePropertyItem : PropertyItem
    {
        private readonly IReadOnlyList<Choice> choices;

        public ChoicePropertyItem(string identifier, IEnumerable<Choice> choices, Choice value)
            : base(identifier)
        {
            this.choices = (choices ?? throw new ArgumentNullException(nameof(choices))).ToList().AsReadOnly();
            if (this.choices.Count == 0)
                throw new ArgumentException("A choice item needs at least one choice", nameof(choices));
            SetByChoice(value ?? this.choices[0]);
        }

        /// <summary>
        /// A boolean item holding <paramref name="value"/>.
        /// </summary>
        public ChoicePropertyItem(string identifier, bool value)
            : this(identifier, BooleanChoice.All, BooleanChoice.From(value))
        {
        }

        public IEnumerable<Choice> Choices => choices;

        public Choice Value { get; private set; }

        /// <summary>
        /// Selects this item's own choice whose identifier equals that of <paramref name="choice"/>.
        /// </summary>
        public void SetByChoice(Choice choice)
        {
            if (choice is null)
                throw new ArgumentNullException(nameof(choice));
            SetById(choice.ChoiceIdentifier);
        }

        /// <summary>
        /// Selects the choice with this identifier; an unknown identifier throws ArgumentException.
        /// </summary>
        public void SetById(string choiceIdentifier)
        {
            var choice = choices.FirstOrDefault(c => string.Equals(c.ChoiceIdentifier, choiceIdentifier, StringComparison.Ordinal));
            if (choice is null)
                throw new ArgumentException($"\"{choiceIdentifier}\" is not a choice of {Identifier}");
            Value = choice;
        }

        public override PropertyItem Clone() => new ChoicePropertyItem(Identifier, choices, Value);

        public override string ValueAsString() => Value.ChoiceIdentifier;

        internal override void ParseValue(string text)
        {
            if (Value is BooleanChoice)
            {
                var trimmed = text?.Trim();
                if (bool.TryParse(trimmed, out var flag))
                {
                    SetByChoice(BooleanChoice.From(flag));
                    return;
                }
                if (trimmed == "0" || trimmed == "1")
                {
                    SetByChoice(BooleanChoice.From(trimmed == "1"));
                    return;
                }
            }
            SetById(text);
        }

        internal override void CopyValueFrom(PropertyItem source) => SetByChoice(SourceOfSameKind<ChoicePropertyItem>(source).Value);
    }

    /// <summary>
    /// Raw bytes. Text form: the bytes as decimal numbers separated by ','.
    /// </summary>
    public class BytesPropertyItem : PropertyItem
    {
        public BytesPropertyItem(string identifier, IEnumerable<byte> values)
            : base(identifier)
        {
            Values = new Collection<byte>((values ?? Enumerable.Empty<byte>()).ToList());
        }

        /// <summary>
        /// The item's own collection; changes to it are changes to the item.
        /// </summary>
        public Collection<byte> Values { get; }

        public override PropertyItem Clone() => new BytesPropertyItem(Identifier, Values);

        public override string ValueAsString() => string.Join(",", Values.Select(b => b.ToString(CultureInfo.InvariantCulture)));

        internal override void ParseValue(string text)
        {
            var parsed = string.IsNullOrWhiteSpace(text)
                ? new List<byte>()
                : text.Split(',').Select(ParseByte).ToList();
            Replace(parsed);
        }

        internal override void CopyValueFrom(PropertyItem source) => Replace(SourceOfSameKind<BytesPropertyItem>(source).Values.ToList());

        private static byte ParseByte(string text)
        {
            if (byte.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                return value;
            throw new FormatException($"\"{text}\" is not a byte");
        }

        private void Replace(IEnumerable<byte> values)
        {
            Values.Clear();
            foreach (var value in values)
                Values.Add(value);
        }
    }
}
