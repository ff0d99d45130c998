using System.Net;

namespace Obletro.Api
{
    /// <summary>
    /// The server answered 404: the requested item does not exist (any more).
    /// </summary>
    public class NotFoundException : WebException
    {
        public NotFoundException(string message) : base(message, WebExceptionStatus.ProtocolError)
        {
        }
    }
}
