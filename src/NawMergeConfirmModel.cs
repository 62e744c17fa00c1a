/*
 * NawModel that also carries a list of simple naw models.
 */
using System.Collections.Generic;

namespace QuaraNo.NawHelper;

public class NawMergeConfirmModel : NawModel
{
	public List<SimpleNawModel>? mergeNaw { get; set; }
}
