/*
 * Stand-in for the CMS framework: relates content type bases to the classes that implement them.
 */
namespace EPiServer.DataAbstraction.RuntimeModel;

public interface IContentTypeBaseResolver
{
    /// <summary>The class implementing the base, or null when there is no such base.</summary>
    Type? Resolve(ContentTypeBase contentTypeBase);

    /// <summary>The base a model class belongs to, or Undefined.</summary>
    ContentTypeBase Resolve(Type modelType);
}
