/*
 * Guards content commands against system keys: hidden keys are reported as not found and
 * restricted keys as a 400 problem, with false telling the caller the key was rejected.
 */
using EPiServer.Core;
using EPiServer.DataAccess;
using Dalnonix.Cms.Contracts.V1.Content;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace Dalnonix.Cms.Service.V1.Content
{
    internal abstract class ContentCommandContext : CommandContext<ContentNode>
    {
        public virtual bool ValidateRestrictedResource()
        {
            // Hidden is checked before Restricted, so a key in both sets gets not found rather
            // than the restricted problem.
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

        /// <summary>
        /// Fills the message overload with the current key.
        /// </summary>
        public virtual void NotFound()
        {
            NotFound($"Unable to find content item with key '{Key}'.");
        }
    }
}
