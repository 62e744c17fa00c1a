/*
 * Temporary uploaded file extended with an optional inline flag, attachment role and printer
 * profile id, all three nullable with no defaults.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms;

namespace QuaraNo.NawHelper.Email
{
    public class SendInvitationAttachment: TemporaryUploadedFileModel
    {
        public bool? Inline { get; set; }
        public SendEmailAttachmentRole? Role { get; set; }
        public uint? FkPrinterProfile { get; set; }
    }
}
