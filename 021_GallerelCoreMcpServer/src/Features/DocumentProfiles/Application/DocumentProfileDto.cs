/*
 * Positional record carrying a document profile's id, title, slug and read-only list of parts.
 */
using System.Collections.Generic;

namespace Gallerel.Core.McpServer.Features.DocumentProfiles.Application;

public record DocumentProfileDto(
    int Id,
    string Title,
    string Slug,
    IReadOnlyList<DocumentProfilePartDto> Parts);
