/*
 * A public API resource that is identified by a key, such as a content type, property group,
 * locale or display template.
 */
namespace Dalnonix.Cms.Contracts.V1;

public interface IResource
{
    string Key { get; }
}
