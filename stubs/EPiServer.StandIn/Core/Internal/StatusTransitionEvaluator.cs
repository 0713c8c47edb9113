/*
 * Stand-in for the CMS framework: the status transition a save leads to, by the content store's
 * rules.
 */
using EPiServer.DataAccess;

namespace EPiServer.Core.Internal;

internal sealed class StatusTransitionEvaluator : IStatusTransitionEvaluator
{
    public StatusTransition Evaluate(IContent content, SaveAction action) => ContentStore.Evaluate(content, action);
}
