/*
 * Extension helpers on naw models. They build name and salutation text, load a naw's open company
 * links, and follow the PkHistory chain to the current record. They also merge lists of phone
 * numbers, e-mails, simple naw models and related companies. Phone and e-mail merges compare
 * values without regard to case and return fresh copies that carry no Id. The simple naw and
 * company merges keep the original instances and add new ones by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaraNo.Common.Extensions;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

public static class NawModelExtensions
{
	/// <summary>
	/// Returns naw formatal.
	/// initials + prefix + surname
	/// </summary>
	/// <param name="model">The <see cref="INawModel"/>.</param>
	/// <returns>A <see cref="string"/>The naw formal.</returns>
	public static string NawFormal(this INawModel model)
	{
		return new List<string>().AddNotNull(model.Initials)
			.AddNotNull(model.Prefix)
			.AddNotNull(model.Surname)
			.Combine(" ");
	}

	public static string? SalutationDutch(this NawModel naw)
	{
		string name = new List<string?>
		{
			naw.Prefix,
			naw.Surname
		}.Combine(" ");
		// The m and v genders choose the two titled forms, and any other value, including null,
		// gets the untitled form. Example: m with Prefix "van" and Surname "Dijk" gives "Geachte
		// heer van Dijk".
		if (naw.Gender == SrvNawGender.m)
		{
			return "Geachte heer " + name;
		}
		if (naw.Gender == SrvNawGender.v)
		{
			return "Geachte mevrouw " + name;
		}
		return "Geachte " + name;
	}

	public static INawModel? AddCompanies(this INawModel naw, EntityHelper entityHelper)
	{
		if (naw == null) return null;
		EntityProjector<NawRelatedCompanyModel> projector = EntityProjector<NawRelatedCompanyModel>.CreateFromModel();;
		// Selects this naw's company links whose DateEnd is null or later than local DateTime.Now,
		// joined to the company record. The results are ordered by company name and grouped on
		// company id, so a company with several open links appears once.
		Query query = new Query()
			.SetTable(SrvNawCompanyFields.Table)
			.AddJoin(SrvNawCompanyFields.Relations.CompanyNaw)

			.AddCondition(
				SrvNawCompanyFields.FkSrvNaw == naw.Id &
				(
					SrvNawCompanyFields.DateEnd == null |
					SrvNawCompanyFields.DateEnd > DateTime.Now
				)
			)

			.AddOrder(SrvNawFields.Name)
			.AddGroup(SrvNawFields.Id)
			.AddGroupingAndFields(projector);

		// Replaces Companies on the instance passed in and returns that same instance.
		naw.Companies = projector.Merge(entityHelper, query);
		return naw;
	}

	/// <summary>
	/// Gets the current version from NAW
	/// </summary>
	/// <exception cref="Exception"></exception>
	public static uint? ResolveHistoricNawIdById(EntityHelper entityHelper, uint? fkNaw)
	{
		// A null id returns null without a query. A non-null id either resolves or throws.
		if (!fkNaw.HasValue) return null;

		SrvNawEntity? nawEntity = null;
		List<uint> resolved = new List<uint>();
		while (fkNaw.HasValue)
		{
			ICondition predicates = SrvNawFields.Id == fkNaw.GetValueOrDefault();
			SrvNawEntity? found = entityHelper.FetchEntity<SrvNawEntity>(predicates);

			// A missing record ends the walk and keeps the last record found. Example: if 5 has
			// PkHistory 12 and 12 does not exist, the result is 5. FindCurrentFkNaw returns null
			// in that case instead.
			if (!found.Exists())
			{
				break;
			}
			nawEntity = found;

			// Revisiting an id means the chain loops. Example: 5→9→5 throws on the second fetch of
			// 5.
			if (resolved.Contains(nawEntity.Id))
				throw new Exception("Fetching actual naw id loop detected");

			fkNaw = nawEntity.PkHistory;
			if (!fkNaw.HasValue)
			{
				break;
			}
			resolved.Add(nawEntity.Id);

			fkNaw = nawEntity.PkHistory;
		}

		// This is reached only when the very first id has no record.
		if (nawEntity == null)
			throw new Exception("Can't resolve actual naw from historic naw");

		return nawEntity.Id;
	}

	public static uint? ResolveHistoricNawId(this List<NawModel> singleItemList, EntityHelper entityHelper)
	{
		if (singleItemList.IsEmpty()) return null;

		// Only the first element is resolved, and any other elements are ignored.
		NawModel match = singleItemList.First();
		return ResolveHistoricNawId(match, entityHelper);
	}

	public static uint? ResolveHistoricNawId(this NawModel? nawModel, EntityHelper entityHelper)
	{
		if (nawModel == null) return null;
		return ResolveHistoricNawIdById(entityHelper, nawModel.Id);
	}

	public static uint? ResolveHistoricNawId(this SimpleNawModel? nawModel, EntityHelper entityHelper)
	{
		if (nawModel == null) return null;
		return ResolveHistoricNawIdById(entityHelper, nawModel.Id);
	}

	#region Phonenumbers
	/// <summary>
	/// Copies only FkRole and Phonenumber, so Id and Norm are dropped and the copies count as new
	/// rows. An empty input gives null rather than an empty list.
	/// </summary>
	public static List<NawPhonenumberModel>? AsNew(this List<NawPhonenumberModel>? numbers)
	{
		if (numbers.IsEmpty()) return null;
		return numbers.Select(n => new NawPhonenumberModel
			{
				FkRole = n.FkRole,
				Phonenumber = n.Phonenumber
			}
		).ToList();
	}

	/// <summary>
	/// Copies only FkRole and Email, which drops Id, DateModified and IsDefault.
	/// </summary>
	public static List<NawEmailModel>? AsNew(this List<NawEmailModel>? email)
	{
		if (email.IsEmpty()) return null;
		return email.Select(n => new NawEmailModel
			{
				FkRole = n.FkRole,
				Email = n.Email
			}
		).ToList();
	}


	public static List<NawPhonenumberModel>? Combine(this List<NawPhonenumberModel>? original, List<NawPhonenumberModel>? listToAdd)
	{
		if (original.IsEmpty() && listToAdd.IsEmpty())
			return null;

		if (original.IsEmpty() && !listToAdd.IsEmpty())
			return listToAdd.AsNew();

		if (!original.IsEmpty() && listToAdd.IsEmpty())
			return original.AsNew();

		// Numbers are compared as raw strings, ignoring case. Example: original ["0201234567"]
		// plus ["0201234567", "0612345678"] gives two copies. Numbers written in different formats
		// only match if NormalizePhonenumbers has been applied to both lists.
		IEnumerable<NawPhonenumberModel> toAdd = listToAdd?
			.Where(l => original?.FirstOrDefault(o => string.Equals(o.Phonenumber, l.Phonenumber, StringComparison.OrdinalIgnoreCase)) == null)
			.Select(n => new NawPhonenumberModel
				{
					FkRole = n.FkRole,
					Phonenumber = n.Phonenumber
				}
			);
		return original.AsNew().AddNotNull(toAdd.ToList());
	}

	public static NawPhonenumberModel? GetDefault(this List<NawPhonenumberModel>? phonenumbers)
	{
		if (phonenumbers == null) return null;
		// The phone model has no default flag, so the first number serves as the default.
		return phonenumbers.FirstOrDefault();
	}
	#endregion

	#region Email
	/// <summary>
	/// The default from original wins over one from listToAdd; it is set again on the merged copy
	/// because AsNew drops the flag, also when one side is empty.
	/// </summary>
	public static List<NawEmailModel>? Combine(this List<NawEmailModel>? original, List<NawEmailModel>? listToAdd)
	{
		if (original.IsEmpty() && listToAdd.IsEmpty()) return null;

		List<NawEmailModel> found = (original.AsNew() ?? new List<NawEmailModel>()).CombineIgnoreCase(listToAdd).ToList();
		NawEmailModel? defaultAddress = original?.FirstOrDefault(o => o.IsDefault.GetValueOrDefault()) ?? listToAdd?.FirstOrDefault(a => a.IsDefault.GetValueOrDefault());
		if (defaultAddress != null)
		{
			NawEmailModel? defaultItem = found.FirstOrDefault(r => string.Equals(r.Email, defaultAddress.Email, StringComparison.OrdinalIgnoreCase));
			if (defaultItem != null)
				defaultItem.IsDefault = true;
		}

		return found;
	}
	#endregion

	public static bool IsEmpty(this IEnumerable<string>? list)
	{
		return IEnumerableExtensions.IsEmpty<string>(list);
	}

	public static IEnumerable<NawEmailModel> CombineIgnoreCase(this IEnumerable<NawEmailModel> original, IEnumerable<NawEmailModel>? listToAdd)
	{
		// An empty listToAdd returns the original sequence itself, not a copy.
		if (listToAdd.IsEmpty())
			return original;

		IEnumerable<NawEmailModel> additions = listToAdd
			.Where(l => original.FirstOrDefault(o => string.Equals(o.Email, l.Email, StringComparison.OrdinalIgnoreCase)) == null)
			.Select(n => new NawEmailModel
				{
					FkRole = n.FkRole,
					Email = n.Email
				}
			);
		foreach (NawEmailModel email in additions)
		{
			original = original.Append(email);
		}

		return original;
	}


	public static List<SimpleNawModel>? Combine(this List<SimpleNawModel>? original, List<SimpleNawModel>? listToAdd)
	{
		// Original items are kept as the same instances. A listToAdd item is added only when it
		// has an Id that is not yet in result. Null items and items without an Id are dropped.
		// Example: [1,2] plus [2,3,no Id] gives [1,2,3]. An empty result returns null.
		List<SimpleNawModel> result = new List<SimpleNawModel>();
		if (!original.IsEmpty())
			result.AddNotNull(original);
		if (!listToAdd.IsEmpty())
		{
			foreach (SimpleNawModel? item in listToAdd)
			{
				if (item == null)
					continue;
				if (item.Id.HasValue)
				{
					uint newId = item.Id.GetValueOrDefault();
					SimpleNawModel? exists = result.FirstOrDefault(i => i.Id == newId);
					if (exists == null)
					{
						result.Add(item);
					}

					continue;
				}
			}
		}

		return result.IsEmpty() ? null : result;
	}

	public static List<NawRelatedCompanyModel>? Combine(this List<NawRelatedCompanyModel>? original, List<NawRelatedCompanyModel>? listToAdd)
	{
		// Applies the same Id rules as the simple naw merge. Because result grows during the loop,
		// a duplicate id within listToAdd is added only once.
		List<NawRelatedCompanyModel> result = new List<NawRelatedCompanyModel>();
		if (!original.IsEmpty())
			result.AddNotNull(original);
		if (!listToAdd.IsEmpty())
		{
			foreach (NawRelatedCompanyModel? item in listToAdd)
			{
				if (item == null)
					continue;
				if (item.Id.HasValue)
				{
					uint newId = item.Id.GetValueOrDefault();
					NawRelatedCompanyModel? exists = result.FirstOrDefault(i => i.Id == newId);
					if (exists == null)
					{
						result.Add(item);
					}

					continue;
				}
			}
		}

		return result.IsEmpty() ? null : result;
	}
}
