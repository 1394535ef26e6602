/*
 * Extension method that reports whether a string passes EmailAddressAttribute's format check; that
 * attribute treats null as valid.
 */
using System.ComponentModel.DataAnnotations;

namespace FentaDex.Validation
{
    public static class String
    {
        public static bool IsValidEmailAddress(this string s)
        {
            return new EmailAddressAttribute().IsValid(s);
        }
    }
}
