/*
 * Declares the contract for asynchronously posting an optional payload and getting a typed result
 * back.
 */
using System.Threading.Tasks;

namespace APIConnector
{
    public interface IHttpClient
    {
         Task<T> PostAsync<T>(object dataObject = null);
    }
}
