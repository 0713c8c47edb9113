/*
 * Extends the list options with an optional source filter for changesets. A null source list in
 * the constructor becomes empty, which means no filtering, while assigning null through the init
 * setter throws.
 */
using System;
using System.Collections.Generic;
using Dalnonix.Cms.Service.V1.Models;

namespace Dalnonix.Cms.Service.V1.Content.Changesets;

internal record ListChangesetOptions(IEnumerable<string?>? Sources = null) : ListOptions
{
    public static new readonly ListChangesetOptions Default = new(Sources: null);

    private readonly IEnumerable<string?> _sources = Sources ?? [];

    public IEnumerable<string?> Sources
    {
        get => _sources;
        init => _sources = value ?? throw new ArgumentNullException(nameof(value));
    }
}
