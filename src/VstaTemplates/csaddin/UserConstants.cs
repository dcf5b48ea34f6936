/*
 * Empty template class; the example supplies UserConstants source text that defines Units.
 */
namespace VstaTemplate
{
    public static class UserConstants
    {
    }
}
