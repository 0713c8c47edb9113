/*
 * Binds MappingContext to composition nodes and IContent, passing the outer OperationContext and
 * the member name, empty by default, to its base.
 */
using EPiServer.Core;
using PublicModels = Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content.ModelMapping;

internal sealed class CompositionMappingContext : MappingContext<PublicModels.CompositionNode, IContent>
{
    public CompositionMappingContext(OperationContext outerContext, string member = "") : base(outerContext, member)
    {
    }
}
