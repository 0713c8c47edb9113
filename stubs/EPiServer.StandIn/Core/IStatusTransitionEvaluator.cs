/*
 * Stand-in for the CMS framework: tells what status a save with a given action leads to.
 */
using EPiServer.DataAccess;

namespace EPiServer.Core;

public interface IStatusTransitionEvaluator
{
    StatusTransition Evaluate(IContent content, SaveAction action);
}
