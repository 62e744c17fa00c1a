/*
 * Checks that a customer number is 5 to 8 digits 0-9; null is tested as an empty string and fails.
 */
using System.Text.RegularExpressions;

namespace QuaraNo.NawHelper;

    public class Validators
    {
        static Regex CustomerNumberRegex = new Regex(@"^[0-9]{5,8}$", RegexOptions.Compiled);

        public static bool CustomerNumber(string value)
        {
            return CustomerNumberRegex.IsMatch(value ?? string.Empty);
        }
    }
