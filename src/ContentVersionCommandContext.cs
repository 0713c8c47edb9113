/*
 * Base for commands that act on one content item's versions. It fixes a validator for incoming
 * models and refuses changes to system items before any work is done. It also supplies the shared
 * not-found and deleted problems that subclasses refine.
 */
using Microsoft.AspNetCore.Http.Features;
using Dalnonix.Cms.Contracts.V1.Content;

namespace Dalnonix.Cms.Service.V1.Content;

internal abstract class ContentVersionCommandContext : ContentVersionCommandContext<ContentVersion>
{
}

internal abstract class ContentVersionCommandContext<TResult> : CommandContext<TResult>
    where TResult : class
{
    private readonly ModelValidator _validator = new([typeof(IDictionary<string, PropertyData>)]);

    protected override ModelValidator Validator => _validator;

    /// <summary>
    /// Returns false after recording a problem. Hidden keys get 404 so they look absent, and
    /// restricted keys get 400. Hidden is checked first, so a key in both sets gets 404.
    /// </summary>
    public virtual bool ValidateRestrictedResource()
    {
        if (SystemContent.Hidden.Contains(Key))
        {
            NotFound();
            return false;
        }

        if (SystemContent.Restricted.Contains(Key))
        {
            Problem("RestrictedResource", $"The key '{Key}' refers to a system resource. System resources are read-only and cannot be modified, deleted or copied.", 400);
            return false;
        }

        return true;
    }

    public virtual void NotFound()
    {
        NotFound($"Unable to find content item with key '{Key}'.");
    }

    public virtual void Deleted()
    {
        Problem("InvalidOperation", $"The content item with key '{Key}' has been deleted and can therefore not be modified.", 400); ;
    }
}
