/*
 * Carries the public and internal blueprint through the mapper, together with the locale to map
 * into and the outer operation context.
 */
using Dalnonix.Cms.Service.V1.Content.ModelMapping;

namespace Dalnonix.Cms.Service.V1.Content.Blueprints
{
    internal sealed class BlueprintMappingContext : MappingContext<Contracts.V1.Content.Blueprint, EPiServer.DataAbstraction.Blueprint>
    {
        public string Locale { get; set; } = "";
        public BlueprintMappingContext(OperationContext outerContext)
            : base(outerContext, "")
        {
        }
    }
}
