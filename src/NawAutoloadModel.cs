/*
 * Autoload model whose NawFilter holds naw search criteria: type, free text, tags, source, whether
 * inactive records are shown, and entries already selected. Each criterion is labelled through a
 * NawTranslate key. FkNaw holds a single naw id beside the filter.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Models;

namespace QuaraNo.NawHelper;

public class NawAutoloadModel : AutoloadModel<NawAutoloadModel.NawFilter>
{
	public class NawFilter
	{
		[NawTranslate(Name = "naw_nawtype")]
		public SrvNawNawtype? Nawtype { get; set; }

		[NawTranslate(Name = "naw_query")]
		public string? Naw { get; set; }

		[NawTranslate(Name = "naw_tags")]
		public List<string>? Tags { get; set; }

		[NawTranslate(Name = "naw_source")]
		public uint? FkSource { get; set; }

		[NawTranslate(Name = "naw_show_inactive")]
		public bool? ShowInactive { get; set; }

		[NawTranslate(Name = "naw_selected")]
		[Display(Name = "Selected")]
		public List<SimpleNawModel>? Selected { get; set; }
	}

	public uint? FkNaw { get; set; }
}
