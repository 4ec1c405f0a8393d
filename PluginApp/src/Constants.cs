/*
 * Holds the app cache key under which the name of the current front screen is stored.
 */
namespace Plugin
{
    public static class Constants
    {
        public const string IikoCurrentScreenKey = "current-iiko-screen";
    }
}
