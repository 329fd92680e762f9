/*
 * Declares an enumeration in the MelleNix.enums namespace that has no members.
 */
namespace MelleNix.enums
{
    public enum responseType
    {

    }
}
