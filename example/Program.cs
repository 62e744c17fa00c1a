/*
 * Runs the example end to end. It saves an organisation and then a contact linked to it through
 * the NAW helper. It triggers the mutation processor, searches for the contact's surname and
 * prints the found record's details as indented JSON.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using QuaraNo.Cms;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.NawHelper;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;

// Environment variables override the database and the index folder; the index defaults to a folder
// under the system temp path.
string connectionString = Environment.GetEnvironmentVariable("NAW_DB") ?? NawHost.DefaultConnection;
string indexFolder = Environment.GetEnvironmentVariable("NAW_INDEX") ?? Path.Combine(Path.GetTempPath(), "naw-index");

using ServiceProvider services = NawHost.Create(connectionString, indexFolder);
INawHelper naw = services.GetRequiredService<INawHelper>();
CmsRequestContext request = NawHost.Request(services);

INawModel organisation = naw.Save(request, new NawRecord { Nawtype = SrvNawNawtype.organisation, Name = "Example Trading" });
// The contact refers to the organisation by the Id that the first Save returned, so the
// organisation has to be saved first.
INawModel contact = naw.Save(request, new NawRecord
{
    Nawtype = SrvNawNawtype.contact,
    FirstNames = "Jan",
    Initials = "J.",
    Prefix = "van",
    Surname = "Dijk",
    City = "Utrecht",
    EmailAddresses = new List<NawEmailModel> { new() { Email = "jan@example.com", IsDefault = true } },
    Phonenumbers = new List<NawPhonenumberModel> { new() { Phonenumber = "030 123 4567" } },
    Companies = new List<NawRelatedCompanyModel> { new() { Id = organisation.Id, Role = "Buyer" } },
});

// The host's mutation processor brings the index up to date.
services.GetRequiredService<IMutationHandlerWaitHandler>().Set();

// Several records may match "Dijk", so the hit is picked by the contact's Id; if none matches,
// found is null and GetDetails receives a null id.
INawModel found = naw.Search("Dijk").FirstOrDefault(m => m.Id == contact.Id);
Console.WriteLine(JsonConvert.SerializeObject(naw.GetDetails(found?.Id), Formatting.Indented));
