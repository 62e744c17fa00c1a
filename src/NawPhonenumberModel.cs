using QuaraNo.Cms.Validation;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Models;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;

public class NawPhonenumberModel
{
	[SrvNawPhoneField(SrvNawPhoneFieldIndex.Id)]
	[EntityProjector(true)]
	public uint? Id { get; set; }

	/// <summary>
	/// The role is read from the number's own role column, which holds the property tag id.
	/// </summary>
	[NawTranslate("naw_role")]
	[SrvNawPhoneField(SrvNawPhoneFieldIndex.FkRole)]
	public uint? FkRole { get; set; }

	[NawTranslate("naw_telefoonnummer")]
	[CmsPhoneNumber]
	[SrvNawPhoneField(SrvNawPhoneFieldIndex.Phonenumber)]
	public string? Phonenumber { get; set; }

	/// <summary>
	/// Has no field mapping, so the projector leaves it unset.
	/// </summary>
	public string? Norm { get; set; }


	public override string? ToString()
	{
		return Phonenumber;
	}
}
