// Stand-in for the Clients.Payload client: the client interface.
using System.Threading.Tasks;
using Clients.Payload.Models;

namespace Clients.Payload.Interfaces
{
    public interface IPayloadClient
    {
        /// <summary>
        /// Stores the payload under the key for its expiration
        /// </summary>
        /// <param name="key">Key (the value of the QR printed on the bill)</param>
        /// <param name="model">Payload and expiration</param>
        Task SetInfoAsync(string key, SetPayloadModel model);
    }
}
