/*
 * Stand-in for the CMS framework: names an item that refers to something being deleted.
 */
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class ReferenceInformation
{
    public ReferenceInformation(ContentReference ownerID)
    {
        OwnerID = ownerID;
    }

    /// <summary>The referring item.</summary>
    public ContentReference OwnerID { get; }
}
