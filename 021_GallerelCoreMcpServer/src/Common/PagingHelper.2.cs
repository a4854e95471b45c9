namespace Gallerel.Core.McpServer.Common;

internal static class PagingHelper
{
    /// <summary>
    /// Hard upper bound for <c>take</c> on paged reads; clients needing to page further use <c>skip</c>.
    /// </summary>
    public const int MaxPageSize = 200;

    /// <summary>
    /// Default page size and overflow clamp: non-positive <paramref name="take"/> falls back to 20; values above
    /// <see cref="MaxPageSize"/> are clamped down; negative <paramref name="skip"/> is normalised to 0.
    /// </summary>
    /// <param name="take">Requested page size.</param>
    /// <param name="skip">Requested pagination offset.</param>
    /// <returns>The normalised <c>(take, skip)</c> pair.</returns>
    public static (int take, int skip) Normalize(int take, int skip)
    {
        if (take <= 0)
        {
            take = 20;
        }

        if (take > MaxPageSize)
        {
            take = MaxPageSize;
        }

        if (skip < 0)
        {
            skip = 0;
        }

        return (take, skip);
    }
}
