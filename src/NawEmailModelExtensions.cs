/*
 * Keeps track of which address in a list of e-mail models is the default. The setters clear every
 * IsDefault flag before marking one address. The getters return the flagged address that has a
 * non-empty e-mail, or else the first non-empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Cms;

namespace QuaraNo.NawHelper;

public static class NawEmailModelExtensions
{
	public static void AddAsDefault(this List<NawEmailModel> addresses, string defaultAddress)
	{
		foreach (NawEmailModel address in addresses)
		{
			address.IsDefault = false;
		}

		NawEmailModel? find = addresses.FirstOrDefault(a => string.Equals(a.Email, defaultAddress, StringComparison.OrdinalIgnoreCase));
		if (find == null)
		{
			addresses.Add(new NawEmailModel()
				{
					Email = defaultAddress,
					IsDefault = true
				}
			);
			return;
		}
		find.IsDefault = true;
	}

	public static void SetDefault(this List<NawEmailModel> addresses, NawEmailModel defaultAdress)
	{
		foreach (NawEmailModel address in addresses)
		{
			address.IsDefault = false;
		}

		// The match uses reference equality, so a separate object with the same e-mail still
		// throws. The flags are already cleared at that point, so the list is left with no
		// default.
		NawEmailModel? isValidAddress = addresses.FirstOrDefault(a => a == defaultAdress);
		if (isValidAddress == null)
		{
			throw new Exception("model is not part of the list");
		}
		defaultAdress.IsDefault = true;
	}

	public static NawEmailModel? GetDefaultEmail(this INawModel naw)
	{
		if (naw == null)
			return null;
		List<NawEmailModel>? addresses = naw.EmailAddresses;
		if (addresses == null)
			return null;

		return addresses.GetDefault();
	}

	public static NawEmailModel? GetDefault(this List<NawEmailModel> addresses)
	{
		if (addresses.IsEmpty())
			return null;

		NawEmailModel? defaultAddress = addresses.FirstOrDefault(m => m.IsDefault.GetValueOrDefault() && !string.IsNullOrEmpty(m.Email));
		return defaultAddress ?? addresses.FirstOrDefault(m => !string.IsNullOrEmpty(m.Email));
	}
}
