/*
 * Generic range with a start and end that tests single values and other ranges.
 */
namespace Gallerel.Libraries.Models.Generic.Base.Interfaces
{
	// https://devblogs.microsoft.com/dotnet/csharp-9-records/#range-and-index-support
	public interface IRange<T>
	{
		T Start { get; }
		T End { get; }
		bool Includes(T value);
		bool Includes(IRange<T> range);
	}
}
