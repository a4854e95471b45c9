/*
 * Summarises a queue message: an id plus its insertion time, expiration time and length, each null
 * until set.
 */
namespace Gallerel.Libraries.Azure.Models.Storage;

using System;

public class Message
{
    public string Id { get; set; }

    public DateTimeOffset? FirstMessageInsertionTime { get; set; }

    public DateTimeOffset? FirstMessageExpirationTime { get; set; }

    public int? Length { get; set; }
}
