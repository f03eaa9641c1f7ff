using System;
using System.Collections.Generic;

namespace Oracle.Bridge.Model
{

    /// <summary>
    /// A two-value flag whose Value is "Y" or "N" and whose Name is "Yes" or "No".
    /// </summary>
    public sealed class OfflineFlag
    {
        // This is the collection of valid enum values. Whenever an enum is created it is added to this collection
        // so do not move or remove this variable/property.
        private static readonly Dictionary<string, OfflineFlag> instances =
            new Dictionary<string, OfflineFlag>();

        public static readonly OfflineFlag Yes = new OfflineFlag("Yes", "Y");
        public static readonly OfflineFlag No = new OfflineFlag("No", "N");

        // Forbid public construction
        private OfflineFlag(string name, string value)
        {
            Value = value;
            Name = name;
            // Keyed by the one-letter code, so only "Y" and "N" cast, and lower case throws.
            instances[value] = this;
        }

        public override string ToString()
        {
            return Name;
        }

        public static explicit operator OfflineFlag(string str)
        {
            if (instances.TryGetValue(str, out var result))
                return result;

            throw new InvalidCastException();
        }

        // The public porperties shouldn't change because of "case statements" in switch expressions / statements.
        public string Name { get; }
        public string Value { get; }
    }
}
