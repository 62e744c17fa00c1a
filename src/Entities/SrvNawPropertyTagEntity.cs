/*
 * Maps one row of the table described by SrvNawPropertyTagFields to typed properties; each getter
 * reads through the base's GetValue and each setter writes through its indexer, keyed by the
 * matching field.
 */
using System;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper.Entities {

	public class SrvNawPropertyTagEntity : EntityBase {

		/// <summary>
		/// Binds the entity to that table descriptor before any property is read or written.
		/// </summary>
		public SrvNawPropertyTagEntity() : base(SrvNawPropertyTagFields.Table) {}

		public uint Id {
			get => GetValue<uint>(SrvNawPropertyTagFields.Id.Field);
			set => this[SrvNawPropertyTagFields.Id.Field] = value;
		}

		public string Label {
			get => GetValue<string>(SrvNawPropertyTagFields.Label.Field);
			set => this[SrvNawPropertyTagFields.Label.Field] = value;
		}

		public DateTime? DateRemoved {
			get => GetValue<DateTime?>(SrvNawPropertyTagFields.DateRemoved.Field);
			set => this[SrvNawPropertyTagFields.DateRemoved.Field] = value;
		}

		public DateTime? DateModified {
			get => GetValue<DateTime?>(SrvNawPropertyTagFields.DateModified.Field);
			set => this[SrvNawPropertyTagFields.DateModified.Field] = value;
		}
	}
}
