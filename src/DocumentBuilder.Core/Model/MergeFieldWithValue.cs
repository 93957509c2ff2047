/*
 * Pairs a merge field name with its substitution value; equality and hashing use Name alone, so
 * same-named entries with different values count as equal.
 */
namespace DocumentBuilder.Core.Model;

public class MergeFieldWithValue : IEquatable<MergeFieldWithValue>
{
    public string? Name { get; set; }
    public string? Value { get; set; }

    public bool Equals(MergeFieldWithValue? other)
    {
        if (other == null) return false;

        return Name == other.Name;
    }

    public override bool Equals(object? obj) => Equals(obj as MergeFieldWithValue);
    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
}
