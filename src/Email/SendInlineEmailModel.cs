/*
 * Email request tied to a single entity id or a list of entity ids, both serialized through
 * EncryptedSerializer under short JSON keys, together with uploaded attachments and an optional
 * flag for sending separately.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms;

namespace QuaraNo.NawHelper.Email
{
    public class SendInlineEmailModel : SendEmailModelBase
    {
        [JsonConverter(typeof(EncryptedSerializer))]
        [JsonProperty("s")]
        public uint? FkEntity { get; set; }

        [JsonConverter(typeof(EncryptedSerializer))]
        [JsonProperty("sss")]
        public List<uint> FkEntities { get; set; }

        public List<SendInvitationAttachment> Attachments { get; set; }

        public bool? SendSeparated { get; set; }
    }
}
