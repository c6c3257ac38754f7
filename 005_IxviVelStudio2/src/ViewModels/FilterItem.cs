/*
 * Describes one filter for the parameters view and compares filters by value. Name, Group, Type
 * and Item must all match for two filters to be equal, while the hash uses only Name, Group and
 * Type, so equal filters still get equal hashes. Both operators go through Equals, and two null
 * references count as equal.
 */
using BelsaBex.Ots.Parameters;

namespace IxviVelStudio2.ViewModels
{
    /// <summary>
    /// Used to hold meta data that defines a filter to be applied to the parameters view.
    /// </summary>
    public class FilterItem : IEquatable<FilterItem>
    {
        public required string Name { get; init; }

        public IParameterGroup Group { get; init; }

        public object Item { get; init; }

        public required FilterType Type { get; init; }

        public bool Equals(FilterItem other)
        {
            return Name == other?.Name && Equals(Group, other.Group) && Type == other.Type && Equals(Item, other.Item);
        }

        public override bool Equals(object obj)
        {
            return obj is FilterItem other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, Group, (int)Type);
        }


        public static bool operator ==(FilterItem left, FilterItem right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(FilterItem left, FilterItem right)
        {
            return !(left == right);
        }
    }
}
