/*
 * Cuts a query value to maxLength characters; a blank value or a limit of zero or less gives an
 * empty string.
 */
namespace Gallerel.Libraries.AspNetCore.Helpers
{
  public static class QueryStringHelper
  {
    public static string TrimForQuery(string value, int maxLength = 512)
    {
      if (string.IsNullOrWhiteSpace(value) || maxLength <= 0)
      {
        return string.Empty;
      }

      return value.Length <= maxLength ? value : value[..maxLength];
    }
  }
}
