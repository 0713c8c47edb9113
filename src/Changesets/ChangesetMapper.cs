/*
 * Converts between the EPiServer Project and the public Changeset model, with one method for
 * reads, one for building a new project and one for updating an existing project.
 */
using Dalnonix.Cms.Contracts.V1.Content;
using Dalnonix.Cms.Extensions;
using EPiServer.DataAbstraction;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal static class ChangesetMapper
{
    public static Changeset MapToPublic(Project project)
    {
        // The public key comes from the project's Alias, and null text fields become empty
        // strings.
        return new Changeset
        {
            Key = project.Alias,
            DisplayName = project.Name ?? string.Empty,
            Source = project.Source ?? string.Empty,
            Created = project.Created.ToTimeStamp(),
            CreatedBy = project.CreatedBy ?? string.Empty,
            LastModified = project.Saved.ToTimeStamp(),
            LastModifiedBy = project.SavedBy ?? string.Empty
        };
    }

    public static Project MapToInternal(Changeset changeset)
    {
        return new Project(changeset.Key)
        {
            Name = changeset.DisplayName,
            Source = changeset.Source
        };
    }

    /// <summary>
    /// Only the display name is copied onto an existing project, so an update leaves its key and
    /// source unchanged.
    /// </summary>
    public static void MapToInternal(Changeset changeset, Project existing)
    {
        existing.Name = changeset.DisplayName;
    }

}
