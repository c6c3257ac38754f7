/*
 * Pairs a power plan's display name with its Guid, with value equality so two instances holding
 * the same name and Guid compare equal and produce the same hash code.
 */
using System.Runtime.InteropServices;
using BelsaBex.Communications.Utils;

namespace IxviVelStudio2.Services;

public class PowerPlan
{
    public Guid Guid;

    public PowerPlan(string name, Guid guid)
    {
        Name = name;
        Guid = guid;
    }

    public string Name { get; }

    public override bool Equals(object? obj)
    {
        return obj is PowerPlan plan && Equals(plan);
    }

    private bool Equals(PowerPlan other)
    {
        // string.Equals compares names ordinally, so names differing only in letter case count as
        // different plans.
        return string.Equals(Name, other.Name) && Guid.Equals(other.Guid);
    }

    public override int GetHashCode()
    {
        return Hasher.Combine(Guid, Name);
    }
}
