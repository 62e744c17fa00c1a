/*
 * Validation helpers for naw models. The address check parses the zipcode and address line with
 * Toolkix. The phone helpers normalize or validate numbers through PhoneNumberUtilWithCountry.
 * Missing values count as valid in both checks.
 */
using System.Collections.Generic;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Extensions;
using QuaraNo.Common.Toolkix;

namespace QuaraNo.NawHelper;

public static class NawModelValidationExtensions
{
	public static bool ValidateDutchStreetNumberZipcode<T>(this T model, Iso3166CacheHelper iso3166CacheHelper) where T : INawModel, new()
	{
		// The lookup runs only when both the address line and the zipcode are filled in; otherwise
		// the check passes.
		if (!string.IsNullOrEmpty(model.Address1) && !string.IsNullOrEmpty(model.Zipcode))
		{
			Toolkix toolkix = new();
			KixModel? kix = toolkix.Set(model.Zipcode, model.Address1);
			if (kix == null || kix.Status != KixStatus.Success)
				return false;

			// A null result or a status other than Success has already failed. A successful result
			// also needs non-empty Huisnummer, Straatnaam and Postcode.
			return !string.IsNullOrEmpty(kix.Huisnummer) &&
			       !string.IsNullOrEmpty(kix.Straatnaam) &&
			       !string.IsNullOrEmpty(kix.Postcode);
		}

		return true;
	}

	public static void NormalizePhonenumbers(this PhoneNumberUtilWithCountry util, List<NawPhonenumberModel>? numbers)
	{
		if (numbers.IsEmpty())
			return;
		foreach (NawPhonenumberModel model in numbers)
		{
			// Each Phonenumber is overwritten in place, and Norm is left untouched.
			model.Phonenumber = util.Normalize(model.Phonenumber);
		}
	}


	public static bool ValidatePhonenumber(this PhoneNumberUtilWithCountry util, string? phonenumber)
	{
		// Null or empty input counts as valid, so the utility is asked only about numbers that are
		// present.
		if (string.IsNullOrEmpty(phonenumber))
			return true;

		return util.IsValid(phonenumber);
	}
}
