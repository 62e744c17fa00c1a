/*
 * Abstract base holding only a subject and an attachment list, both virtual so derived message
 * types can override them.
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
    public abstract class SendMessageModel
    {
        public virtual string Subject { get; set; }
        public virtual List<SendInvitationAttachment> Attachments { get; set; }
    }
}
