// Stand-in for the Clients.Payload client: the payload to store and how long to keep it.
namespace Clients.Payload.Models
{
    public class SetPayloadModel
    {
        /// <summary>
        /// How long the payload is kept, in minutes
        /// </summary>
        public int Expiration { get; set; }

        /// <summary>
        /// The payload (written as JSON)
        /// </summary>
        public object Payload { get; set; }
    }
}
