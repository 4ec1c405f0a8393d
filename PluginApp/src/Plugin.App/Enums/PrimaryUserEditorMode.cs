/*
 * Two modes for the primary user editor: registration or new card.
 */
namespace Plugin.App.Enums
{
    public enum PrimaryUserEditorMode
    {
        Registration,
        NewCard
    }
}
