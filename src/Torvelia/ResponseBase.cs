using System.Net;

namespace Torvelia
{
    /// <summary>
    /// HttpStatus is filled in by the caller and not read from the body; Status 0 means success per
    /// TorveliaManager.Status.
    /// </summary>
    public class ResponseBase
    {
        public HttpStatusCode HttpStatus { get; set; }
        public int Status { get; set; }
        public string Message { get; set; }
    }
}
