/*
 * Single email recipient made up of an address, a display name and an optional NAW record id. The
 * one- and two-argument constructors chain to the three-argument one with a null id. The
 * parameterless constructor leaves all three values null.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Models;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms;

namespace QuaraNo.NawHelper.Email
{
    public class SendNawEmailModel
    {
        public SendNawEmailModel()
        {

        }

        public SendNawEmailModel(string email)
            : this(null, email, null)
        {

        }

        public SendNawEmailModel(string email, string name)
            : this(null, email, name)
        {

        }

        public SendNawEmailModel(uint? fkNaw, string email, string name)
        {
            this.FkNaw = fkNaw;
            this.Email = email;
            this.Name = name;
        }

        public uint? FkNaw { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
