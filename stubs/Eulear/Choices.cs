// Stand-in for the chip vendor's TorreVik.Eulear API (not served): the choice values of choice property items.
using System;
using System.Collections.Generic;

namespace TorreVik.Eulear.EulearApi.PropertyItems.Choices
{
    /// <summary>
    /// One selectable value of a <see cref="ChoicePropertyItem"/>. Two choices are equal when their identifiers are
    /// equal, whatever their instances or runtime types.
    /// </summary>
    public class Choice : IEquatable<Choice>
    {
        public Choice(string choiceIdentifier)
        {
            if (string.IsNullOrEmpty(choiceIdentifier))
                throw new ArgumentException("A choice needs an identifier", nameof(choiceIdentifier));
            ChoiceIdentifier = choiceIdentifier;
        }

        public string ChoiceIdentifier { get; }

        public bool Equals(Choice other) => !(other is null) && string.Equals(ChoiceIdentifier, other.ChoiceIdentifier, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as Choice);

        public override int GetHashCode() => StringComparer.Ordinal.GetHashCode(ChoiceIdentifier);

        public static bool operator ==(Choice x, Choice y) => x is null ? y is null : x.Equals(y);

        public static bool operator !=(Choice x, Choice y) => !(x == y);

        public override string ToString() => ChoiceIdentifier;
    }

    /// <summary>
    /// The two choices of a boolean item, identified "False" and "True".
    /// </summary>
    public class BooleanChoice : Choice
    {
        public static readonly BooleanChoice False = new BooleanChoice(false);
        public static readonly BooleanChoice True = new BooleanChoice(true);

        private BooleanChoice(bool value)
            : base(value ? "True" : "False")
        {
            Value = value;
        }

        /// <summary>
        /// The boolean this choice stands for.
        /// </summary>
        public bool Value { get; }

        /// <summary>
        /// Both choices, false first, as every boolean item offers them.
        /// </summary>
        public static IEnumerable<Choice> All => new Choice[] { False, True };

        public static BooleanChoice From(bool value) => value ? True : False;
    }

    /// <summary>
    /// The ear a streaming module reports itself as.
    /// </summary>
    public class DeviceSideChoice : Choice
    {
        public static readonly DeviceSideChoice Left = new DeviceSideChoice("Left");
        public static readonly DeviceSideChoice Right = new DeviceSideChoice("Right");

        private DeviceSideChoice(string choiceIdentifier)
            : base(choiceIdentifier)
        {
        }

        /// <summary>
        /// Both sides, left first.
        /// </summary>
        public static IEnumerable<Choice> All => new Choice[] { Left, Right };
    }
}
