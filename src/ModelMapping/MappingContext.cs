/*
 * Carries a dotted member path for nested mapping. A context made from another MappingContext
 * appends its member to that context's path, while one made from any other OperationContext starts
 * a new path. The generic form requires the public model and lets the internal model be set later.
 */
using Dalnonix.Cms.Service.V1.Problems;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal abstract class MappingContext : OperationContext
{
    public MappingContext(OperationContext outerContext, string member = "") : base(outerContext)
    {
        if (outerContext is MappingContext mc)
        {
            Path = mc.GetMemberPath(member);
        }
        else
        {
            Path = member;
        }
    }
    public string Path { get; private init; }

    public string GetMemberPath(string member)
    {
        // Example: Path "settings" with member "choices" gives "settings.choices". An empty Path
        // gives just the member.
        return Path.Length > 0 ? Path + "." + member : member;
    }

    public static MappingContext<TPublic, TInternal> Create<TPublic, TInternal>(OperationContext outerContext, TPublic publicModel, TInternal? internalModel = null, string member = "")
        where TPublic : class
        where TInternal : class
    {
        return new(outerContext, member)
        {
            Public = publicModel,
            Internal = internalModel,
        };
    }
}

internal class MappingContext<TPublic, TInternal>(OperationContext outerContext, string member = "") : MappingContext(outerContext, member) where TPublic : class where TInternal : class
{
    public required TPublic Public { get; init; }
    public TInternal? Internal { get; set; }
}
