/*
 * Pairs a merge field name with a value; equality and hashing use Name alone.
 */
using Newtonsoft.Json;
using System;

namespace DocumentBuilder.Core.Model
{
    public class MergeFieldWithValue : IEquatable<MergeFieldWithValue>
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public bool Equals(MergeFieldWithValue other)
        {
            if (other is null)
                return false;

            // Value is ignored, so two entries with the same name but different values compare
            // equal.
            return Name == other.Name;
        }

        public override bool Equals(object obj) => Equals(obj as MergeFieldWithValue);
        public override int GetHashCode() => (Name).GetHashCode();
    }
}
