/*
 * An immutable breadcrumb entry: visible text, plus an optional URL that defaults to null.
 */
namespace Gallerel.WebClientCore.Models.Parts;

public sealed record BreadcrumbCrumb(string Text, string? Url = null);
