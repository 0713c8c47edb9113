/*
 * Stand-in for the CMS framework: a language cannot be deleted while content exists in it.
 */
namespace EPiServer.DataAbstraction;

public class LanguageBranchInUseException : Exception
{
    public LanguageBranchInUseException(string message)
        : base(message)
    {
    }
}
