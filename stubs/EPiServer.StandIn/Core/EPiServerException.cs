/*
 * Stand-in for the CMS framework: the general exception of the framework; callers tell cases apart
 * by string keys in Data.
 */
namespace EPiServer.Core;

public class EPiServerException : Exception
{
    public EPiServerException(string message) : base(message)
    {
    }
}
