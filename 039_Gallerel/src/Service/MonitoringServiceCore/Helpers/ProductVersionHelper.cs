/*
 * Exposes the product version through a lazily computed value: the file version info is read on
 * first access, and the result, even when empty, is reused for the rest of the process.
 */
using System;
using System.Diagnostics;
using Gallerel.Libraries.AspNetCore.Helpers;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Reads the deployed product version once per process.
/// </summary>
public static class ProductVersionHelper
{
	private static readonly Lazy<string> _current = new(ReadCurrent);

	public static string Current => _current.Value;

	private static string ReadCurrent()
	{
		try
		{
			var location = typeof(ProductVersionHelper).Assembly.Location;
			// Single-file or in-memory assemblies have no file path to read.
			if (string.IsNullOrEmpty(location))
			{
				return string.Empty;
			}

			var info = FileVersionInfo.GetVersionInfo(location);
			return Gallerel.Libraries.AspNetCore.Helpers.Version.ToDisplayVersion(info.ProductVersion, info.FileVersion);
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}
}
