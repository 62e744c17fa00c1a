/*
 * Shared shape of an outgoing email request: To, Cc and Bcc recipient lists with item-count
 * attributes, a required subject, an optional message body, and an activity id serialized through
 * EncryptedSerializer under the short JSON key "a". It also defines the roles an attachment can
 * play.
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
    public abstract class SendEmailModelBase
    {
        [JsonConverter(typeof(EncryptedSerializer))]
        [JsonProperty("a")]
        public uint? FkActivity { get; set; }

        [RequiresItems(1, 99)]
        public List<QuaraNo.NawHelper.Email.SendNawEmailModel> To { get; set; }
        [RequiresItems(0, 99)]
        public List<QuaraNo.NawHelper.Email.SendNawEmailModel> Cc { get; set; }
        [RequiresItems(0, 99)]
        public List<QuaraNo.NawHelper.Email.SendNawEmailModel> Bcc { get; set; }

        [Required]
        public string Subject { get; set; }

        public string Message { get; set; }
    }

    public enum SendEmailAttachmentRole
    {
        Attachment = 0,
        InlineImage = 1,
        Invitation = 2,
    }
}
