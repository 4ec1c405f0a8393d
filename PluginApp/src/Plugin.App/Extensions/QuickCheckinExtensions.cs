/*
 * Null-safe checks on quick check-in data: a guest exists when a phone or card number is set, and
 * a promocode when its string is non-empty. A null object gives false for both.
 */
using Plugin.App.Models.SailPlay;

namespace Plugin.App.Extensions
{
    public static class QuickCheckinExtensions
    {
        public static bool HasGuest(this QuickCheckinData quickCheckin)
        {
            return !string.IsNullOrEmpty(quickCheckin?.GuestInfo?.PhoneNumber) || !string.IsNullOrEmpty(quickCheckin?.GuestInfo?.CardNumber);
        }

        public static bool HasPromocode(this QuickCheckinData quickCheckin)
        {
            return !string.IsNullOrEmpty(quickCheckin?.Promocode);
        }
    }
}
