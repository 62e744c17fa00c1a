/*
 * Moves open company links off superseded organisation records. CorrectCompanyRelations selects
 * the organisation records that have a PkHistory and are joined to a company link with no DateEnd.
 * For each one, FindCurrentFkNaw follows the PkHistory chain to its last record. The open links
 * that point at the old id are then rewritten to that record's id, all inside one transaction that
 * is committed once after the loop.
 */
using System;
using System.Collections.Generic;
using QuaraNo.Cms;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

public static class INawHelperExtensions
{
	public static void CorrectCompanyRelations(this INawHelper nawHelper)
	{
		using EntityHelper entityHelper = EntityHelper.Create();
		// Every UpdateDirect below runs inside this transaction, which is committed once at the
		// end.
		entityHelper.Transaction();

		Query historicNaw = new Query()
			.SetTable(SrvNawFields.Table)
			.AddJoin(SrvNawFields.Relations.CompanyRelation)
			.AddCondition(
				SrvNawFields.Nawtype == SrvNawNawtype.organisation &
				SrvNawFields.PkHistory != null &
				SrvNawCompanyFields.DateEnd == null
			);

		List<SrvNawEntity> collection = entityHelper.FetchCollection<SrvNawEntity>(historicNaw);
		foreach (SrvNawEntity? item in collection)
		{
			// Returns null on a history cycle or a missing record; those links stay as they are.
			uint? fkCurrentNaw = FindCurrentFkNaw(entityHelper, item.Id);
			if (fkCurrentNaw.HasValue)
			{
				// Only FkSrvNawCompany is set, and only on links to the old id whose DateEnd is
				// null. Closed links keep pointing at the historic record. Example: if 5 has
				// PkHistory 9 and 9 has none, the open links to 5 move to 9.
				entityHelper.UpdateDirect(new SrvNawCompanyEntity
					{
						FkSrvNawCompany = fkCurrentNaw
					},
					SrvNawCompanyFields.FkSrvNawCompany == item.Id & SrvNawCompanyFields.DateEnd == null
				);
			}
		}

		entityHelper.Commit();
	}

	/// <summary>
	/// Walks PkHistory to the end of the chain; null when a record repeats or is missing.
	/// </summary>
	private static uint? FindCurrentFkNaw(EntityHelper entityHelper, uint fkNaw)
	{
		List<uint> resolved = new List<uint>();
		SrvNawEntity? nawEntity = null;
		while (true)
		{
			nawEntity = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == fkNaw);
			if (nawEntity == null) break;
			// The repeat check comes before the end check, so a cycle returns null. Trace for
			// 5→9→5: 5 is added, then 9, then 5 is fetched again and found in resolved.
			if (resolved.Contains(nawEntity.Id))
				return null;
			if (!nawEntity.PkHistory.HasValue) break;
			resolved.Add(nawEntity.Id);

			fkNaw = nawEntity.PkHistory.Value;
		}

		if (nawEntity == null)
			return null;
		return nawEntity.Id;
	}
}
