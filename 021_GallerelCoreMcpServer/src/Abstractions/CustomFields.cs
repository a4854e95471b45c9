/*
 * Two immutable records carry custom field and custom metadata definitions, each with integer type
 * codes.
 */
using System;

namespace Gallerel.Core.McpServer.Abstractions;

/// <summary>
/// As records, instances with identical member values compare equal.
/// </summary>
public record CustomFieldDto(int Id, string Name, string Description, int ValueType, bool SingleValue, bool IsActive, DateTime CreatedUtc);

public record CustomMetaDataDto(int Id, string Name, string Description, int DataType, int RepositoryTypes, int RepositoryTypesRequired, bool IsActive, DateTime CreatedUtc);
