/*
 * Flat customer export shape in which each property names, through SrvNawField attributes, the
 * source field that fills it.
 */
using System.Runtime.Serialization;
using QuaraNo.NawHelper.Entities;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper;
    public class NawCustomerExportModel
    {
        /// <summary>
        /// Id is kept out of data-contract serialization yet marked for the entity projector.
        /// </summary>
        [IgnoreDataMember]
        [EntityProjector(true)]
        [SrvNawField(SrvNawFieldIndex.Id)]
        public uint? Id { get; set; }

        [SrvNawField(SrvNawFieldIndex.Name)]
        public string Name { get; set; }

        [SrvNawField(SrvNawFieldIndex.Address1)]
        public string Address1 { get; set; }

        [SrvNawField(SrvNawFieldIndex.Address2)]
        public string Address2 { get; set; }

        [SrvNawField(SrvNawFieldIndex.Zipcode)]
        public string Zipcode { get; set; }

        [SrvNawField(SrvNawFieldIndex.City)]
        public string City { get; set; }

        /// <summary>
        /// Phone lists three source fields, the phone-number field and the Phone and Phonemob
        /// fields, with Priority values 1, 2 and 3.
        /// </summary>
        [SrvNawPhoneField(SrvNawPhoneFieldIndex.Phonenumber, Priority = 1)]
        [SrvNawField(SrvNawFieldIndex.Phone, Priority = 2)]
        [SrvNawField(SrvNawFieldIndex.Phonemob, Priority = 3)]
        public string Phone { get; set; }

        [SrvNawField(SrvNawFieldIndex.CustomerNumber)]
        public string CustomerNumber { get; set; }

        [SrvNawField(SrvNawFieldIndex.CreditorNumber)]
        public string CreditorNumber { get; set; }
    }
