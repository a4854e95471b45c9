using System;

namespace Gallerel.Libraries.Model.Transfigures;

/// <summary>
/// Levels of Transfigure
/// </summary>
[Flags]
public enum TransfigureScope
{
	None = 0,

	Changes = 1,

	Simple = 2,

	Complete = 4,

	Audit = 8,

	/// <summary>
	/// Auditing is 9, that is Audit (8) combined with Changes (1).
	/// </summary>
	Auditing = 9
}
