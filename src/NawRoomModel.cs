/*
 * Room row of a company naw record, with each property mapped to a column through
 * SrvNawCompanyRoomField. Label and FkSrvNaw are required, and Capacity is optional.
 */
using System.ComponentModel.DataAnnotations;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

public class NawRoomModel
{
	[EntityProjector(true)]
	[SrvNawCompanyRoomField(SrvNawCompanyRoomFieldIndex.Id)]
	public uint? Id { get; set; }

	[Required]
	[SrvNawCompanyRoomField(SrvNawCompanyRoomFieldIndex.Label)]
	public string? Label { get; set; }

	[SrvNawCompanyRoomField(SrvNawCompanyRoomFieldIndex.Capacity)]
	public uint? Capacity { get; set; }

	[Required]
	[SrvNawCompanyRoomField(SrvNawCompanyRoomFieldIndex.FkSrvNaw)]
	public uint? FkSrvNaw { get; set; }
}
