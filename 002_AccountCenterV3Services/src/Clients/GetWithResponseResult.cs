/*
 * Holds a typed Data value together with an HttpResponseMessage, as two independently settable
 * properties.
 */
using System.Net.Http;
using AccountCenterV3.Models;

namespace AccountCenterV3.Services.Clients
{
    public class GetWithResponseResult<T>
    {
        public T Data { get; set; }
        public HttpResponseMessage Response { get; set; }
    }
}
