/*
 * Stand-in for the CMS framework: how many inheritance steps lie between a type and one of its
 * base types.
 */
namespace EPiServer.Extensions.Internal;

public static class TypeDistanceCalculator
{
    /// <summary>
    /// 0 when the types are equal, 1 for the direct base type and so on; int.MaxValue when
    /// <paramref name="ancestor"/> is not a base type of <paramref name="type"/>.
    /// </summary>
    public static int GetDistance(Type ancestor, Type type)
    {
        var distance = 0;
        for (var current = type; current is not null; current = current.BaseType, distance++)
        {
            if (current == ancestor)
                return distance;
        }

        return int.MaxValue;
    }
}
