/*
 * E-mail row of a naw record, with each property mapped to a column through SrvNawEmailField.
 * ToString returns the address, so the model prints as its e-mail.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using QuaraNo.Cms.Validation;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

public class NawEmailModel
{
	[EntityProjector(true)]
	[SrvNawEmailField(SrvNawEmailFieldIndex.Id)]
	public uint? Id { get; set; }

	[SrvNawEmailField(SrvNawEmailFieldIndex.FkRole)]
	public uint? FkRole { get; set; }

	[SrvNawEmailField(SrvNawEmailFieldIndex.Email)]
	[CmsEmail]
	public string? Email { get; set; }

	/// <summary>
	/// The value is mapped to its column but excluded from model binding, Json.NET output and data
	/// contract serialization, so a request cannot set it.
	/// </summary>
	[BindNever]
	[JsonIgnore]
	[IgnoreDataMember]
	[SrvNawEmailField(SrvNawEmailFieldIndex.DateModified)]
	public DateTime? DateModified { get; set; }

	[SrvNawEmailField(SrvNawEmailFieldIndex.IsDefault)]
	public bool? IsDefault { get; set; }

	public override string? ToString()
	{
		return this.Email;
	}
}
