/*
 * A static Log method that takes text and has an empty body.
 */
using System.Web;

namespace Gallerel.UpdateClient.Helpers
{
    public static class LogHelper
    {
        public static void Log(string text)
        {   
        }

    }
}
