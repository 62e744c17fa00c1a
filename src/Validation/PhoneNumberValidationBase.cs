/*
 * Normalizes and validates phone numbers with libphonenumber, using the utility and default
 * country held by the injected PhoneNumberUtilWithCountry.
 */
using PhoneNumbers;
using QuaraNo.Cms.Validation;

namespace QuaraNo.NawHelper.Validation;

    public abstract class PhoneNumberValidationBase
    {
        public readonly PhoneNumberUtilWithCountry PhoneNumberUtilWithCountry;

        public PhoneNumberValidationBase(PhoneNumberUtilWithCountry phoneNumberUtilWithCountry)
        {
            PhoneNumberUtilWithCountry = phoneNumberUtilWithCountry;
        }

        /// <summary>
        /// Returns null for blank, impossible or invalid input for the country, else the E.164
        /// form.
        /// </summary>
        public virtual string NormalizeNumber(string phoneNumber)
        {
            var util = PhoneNumberUtilWithCountry.Util;
            var country = PhoneNumberUtilWithCountry.Country;

            if (string.IsNullOrEmpty(phoneNumber.Slim()))
                return null;

            // The possible-number check runs before Parse, which throws on input it cannot parse.
            if (!util.IsPossibleNumber(phoneNumber, country))
                return null;

            var phone = util.Parse(phoneNumber, country);
            if (!util.IsValidNumber(phone))
                return null;

            return util.Format(phone, PhoneNumberFormat.E164);
        }

        public virtual bool Validate(string phoneNumber)
        {
            return PhoneNumberUtilWithCountry.IsValid(phoneNumber);
        }
    }
