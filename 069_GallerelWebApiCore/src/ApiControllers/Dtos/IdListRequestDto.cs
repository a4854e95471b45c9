/*
 * Base request shape whose Ids list must be set at construction.
 */
using System.Collections.Generic;

namespace Gallerel.WebApiCore.ApiControllers.Dtos;

public class IdListRequestDto
{
	public required List<int> Ids { get; set; }
}
