/*
 * User gender, with None first so it is the default value (0) when unset.
 */
namespace Clients.SailPlay.Enums;

public enum Gender
{
    None,
    Male,
    Female
}
