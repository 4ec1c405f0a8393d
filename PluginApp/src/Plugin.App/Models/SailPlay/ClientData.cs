/*
 * Holds a client's phone and card, a cache key and a card-use flag.
 */
namespace Plugin.App.Models.SailPlay
{
    public class ClientData
    {
        public string CacheKey { get; set; }

        public string Phone { get; set; }

        public string Card { get; set; }

        public bool IsUseCard { get; set; }
    }
}
