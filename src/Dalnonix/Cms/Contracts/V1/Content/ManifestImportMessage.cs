/*
 * One outcome or error of a manifest import, for a section and optionally one resource in it.
 */
namespace Dalnonix.Cms.Contracts.V1.Content;

public record ManifestImportMessage(string Section, string? Detail, string? Resource = null);
