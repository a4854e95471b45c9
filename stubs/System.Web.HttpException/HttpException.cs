// Stand-in for System.Web.HttpException (.NET Framework only): an exception that carries an HTTP status code.
namespace System.Web
{
    public class HttpException : Exception
    {
        private readonly int _httpCode;

        public HttpException(int httpCode, string message) : base(message)
        {
            _httpCode = httpCode;
        }

        public int GetHttpCode() => _httpCode;
    }
}
