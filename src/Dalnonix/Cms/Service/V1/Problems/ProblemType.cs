/*
 * Problem codes that the service sets on problem responses; each value equals its name.
 */
namespace Dalnonix.Cms.Service.V1.Problems;

public static class ProblemType
{
    public const string InvalidModel = nameof(InvalidModel);
    public const string InvalidBaseType = nameof(InvalidBaseType);
    public const string BreakingChanges = nameof(BreakingChanges);
}
