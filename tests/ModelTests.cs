/*
 * Exercises the contact-record models and helpers with xUnit facts: phone normalisation, field
 * validation, Dutch address checks, names and salutations, merging of email and phone lists, name
 * similarity, and JSON of the mail model. Services come from the shared TestHost container, either
 * through its Naw and Request members or by resolving a type. Broken runs full DataAnnotations
 * validation and reduces the outcome to a sorted set of failing member names, so a fact can assert
 * exactly which properties fail. The class has no fields, so the facts share only what TestHost
 * provides.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuaraNo.Cms.Iso3166;
using QuaraNo.Cms.Validation;
using QuaraNo.NawHelper.Email;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using QuaraNo.NawHelper.Models;
using QuaraNo.NawHelper.Validation;
using Xunit;
using static QuaraNo.NawHelper.Common.SimilarityDetection;

namespace QuaraNo.NawHelper.Tests;

public class ModelTests
{
    /// <summary>
    /// Gives the facts a concrete PhoneNumberValidationBase, so NormalizeNumber and Validate can be
    /// called directly with the container's phone utility.
    /// </summary>
    private sealed class PhoneCheck(PhoneNumberUtilWithCountry util) : PhoneNumberValidationBase(util);

    /// <summary>
    /// Asks the container on every access. The facts use it both as a constructor argument and as
    /// the receiver of the phone extension methods.
    /// </summary>
    private static PhoneNumberUtilWithCountry Util => TestHost.Services.GetRequiredService<PhoneNumberUtilWithCountry>();

    private static string[] Broken(object model)
    {
        List<ValidationResult> results = new();
        // validateAllProperties makes every validation attribute run, not only Required. Passing
        // TestHost.Services as the service provider lets validators that look up services through
        // the context find them.
        Validator.TryValidateObject(model, new ValidationContext(model, TestHost.Services, null), results, validateAllProperties: true);
        // Results without member names add nothing. Distinct plus Order turn the rest into a
        // sorted set, which is why every expected array below is written in alphabetical order.
        return results.SelectMany(r => r.MemberNames).Distinct().Order().ToArray();
    }

    [Fact]
    public void PhoneNumbersComeOutInE164()
    {
        INawHelper naw = TestHost.Naw;
        // The test expects E.164 both for a national number and for one written with a foreign
        // country code, and null for input that is too short, non-numeric or null.
        Assert.Equal("+31201234567", naw.ValidateAndNormalizePhonenumber("020 123 4567"));
        Assert.Equal("+32475123456", naw.ValidateAndNormalizePhonenumber("+32 475 12 34 56"));
        Assert.Null(naw.ValidateAndNormalizePhonenumber("12"));
        Assert.Null(naw.ValidateAndNormalizePhonenumber("not a number"));
        Assert.Null(naw.ValidateAndNormalizePhonenumber(null));
        NawRecordHelper helper = TestHost.Services.GetRequiredService<NawRecordHelper>();
        // NormalizePhonenumber does not give null for input it cannot parse: the last case expects
        // the text back trimmed, with inner runs of spaces reduced to one.
        Assert.Equal("+31612345678", helper.NormalizePhonenumber(" 06-12345678 "));
        Assert.Equal("12 34", helper.NormalizePhonenumber("  12   34 "));
    }

    [Fact]
    public void PhoneNumberValidationBaseNormalizesOrGivesNull()
    {
        PhoneCheck check = new(Util);
        // Blank input, too few digits and a number starting with a run of zeros all give null, and
        // Validate rejects the same zero-led number.
        Assert.Equal("+31612345678", check.NormalizeNumber("06 12345678"));
        Assert.Null(check.NormalizeNumber("   "));
        Assert.Null(check.NormalizeNumber("123"));
        Assert.Null(check.NormalizeNumber("0001234567"));
        Assert.True(check.Validate("0201234567"));
        Assert.False(check.Validate("0001234567"));
    }

    [Fact]
    public void NormalizeAndValidatePhonenumberExtensions()
    {
        List<NawPhonenumberModel> numbers = new() { new() { Phonenumber = "020 123 4567" }, new() { Phonenumber = " 12  34 " } };
        // The extension rewrites the models in place: the parseable number becomes E.164 and the
        // other one only loses extra whitespace.
        Util.NormalizePhonenumbers(numbers);
        Assert.Equal(new[] { "+31201234567", "12 34" }, numbers.Select(n => n.Phonenumber));
        // Empty and null pass; only non-empty text that does not parse fails.
        Assert.True(Util.ValidatePhonenumber(""));
        Assert.True(Util.ValidatePhonenumber(null));
        Assert.True(Util.ValidatePhonenumber("+31 20 123 4567"));
        Assert.False(Util.ValidatePhonenumber("123"));
    }

    [Fact]
    public void ValidationReportsExactlyTheBrokenFields()
    {
        // A contact without Surname or Initials, plus five malformed values. The expected list
        // shows that both names are required for a contact and that a birth date 101 years back is
        // out of range.
        NawRecord contact = new()
        {
            Nawtype = SrvNawNawtype.contact,
            InvoiceEmail = "no-mail",
            Website = "not a url",
            ChamberOfCommerce = "KvK12",
            Iban = "NL91ABNA0417164301",
            BirthDay = DateTime.Today.AddYears(-101),
        };
        Assert.Equal(new[] { "BirthDay", "ChamberOfCommerce", "Iban", "Initials", "InvoiceEmail", "Surname", "Website" }, Broken(contact));
        (contact.Surname, contact.Initials, contact.InvoiceEmail, contact.Website) = ("Dijk", "J.", "jan@x.nl", "https://x.nl");
        (contact.ChamberOfCommerce, contact.Iban, contact.BirthDay) = (" 12345678 ", "NL91 ABNA 0417 1643 00", DateTime.Today.AddYears(-40));
        // The accepted values include a chamber-of-commerce number padded with spaces and an IBAN
        // written in groups, so both checks are expected to tolerate that whitespace.
        Assert.Empty(Broken(contact));
        // A birth day six months back also fails, so the test expects very recent dates to be
        // rejected as well as very old ones.
        contact.BirthDay = DateTime.Today.AddMonths(-6);
        Assert.Equal(new[] { "BirthDay" }, Broken(contact));

        // A bare organisation fails only on Name, and a record without Nawtype fails on Nawtype
        // even when Name is set.
        Assert.Equal(new[] { "Name" }, Broken(new NawRecord { Nawtype = SrvNawNawtype.organisation }));
        Assert.Equal(new[] { "Nawtype" }, Broken(new NawRecord { Name = "x" }));
        // An address whose domain has no dot is expected to be rejected.
        Assert.Equal(new[] { "Email" }, Broken(new NawEmailModel { Email = "jan@localhost" }));
        Assert.Empty(Broken(new NawEmailModel { Email = "jan@x.nl" }));
        Assert.Equal(new[] { "Phonenumber" }, Broken(new NawPhonenumberModel { Phonenumber = "0001234567" }));
        Assert.Empty(Broken(new NawPhonenumberModel { Phonenumber = "020 123 4567" }));
        Assert.Equal(new[] { "FkSrvNaw", "Label" }, Broken(new NawRoomModel()));

        // To is present but empty and Cc holds 100 entries. Both are expected to fail, together
        // with the missing Subject, while one recipient plus a subject pass.
        SendInlineEmailModel mail = new() { To = new(), Cc = Enumerable.Range(0, 100).Select(i => new SendNawEmailModel($"a{i}@x.nl")).ToList() };
        Assert.Equal(new[] { "Cc", "Subject", "To" }, Broken(mail));
        Assert.Empty(Broken(new SendInlineEmailModel { To = new() { new SendNawEmailModel("jan@x.nl", "Jan") }, Subject = "Hi" }));
    }

    [Fact]
    public void DutchStreetNumberAndPostcode()
    {
        Iso3166CacheHelper iso = Iso3166CacheHelper.Instance;
        // A lowercase postcode with a space and a house number with a letter suffix pass.
        Assert.True(new NawRecord { Address1 = "Kerkstraat 12a", Zipcode = "1234 ab" }.ValidateDutchStreetNumberZipcode(iso));
        // Without a postcode the check passes even though the line has no house number. A postcode
        // with a numberless line fails, and so does a postcode starting with 0.
        Assert.True(new NawRecord { Address1 = "Kerkstraat", Zipcode = null }.ValidateDutchStreetNumberZipcode(iso));
        Assert.False(new NawRecord { Address1 = "Kerkstraat", Zipcode = "1234AB" }.ValidateDutchStreetNumberZipcode(iso));
        Assert.False(new NawRecord { Address1 = "Kerkstraat 12", Zipcode = "0123 AB" }.ValidateDutchStreetNumberZipcode(iso));
    }

    [Fact]
    public void NamesAndSalutations()
    {
        NawRecord naw = new() { Nawtype = SrvNawNawtype.contact, Initials = "J.", Prefix = "van", Surname = "Dijk", Gender = SrvNawGender.m };
        // NawFormal joins initials, prefix and surname with single spaces, and leaves the prefix
        // out when it is null.
        Assert.Equal("J. van Dijk", naw.NawFormal());
        // m gives heer and v gives mevrouw. A null Gender drops the title and keeps only the
        // lowercase prefix and the surname.
        Assert.Equal("Geachte heer van Dijk", naw.SalutationDutch());
        naw.Gender = SrvNawGender.v;
        Assert.Equal("Geachte mevrouw van Dijk", naw.SalutationDutch());
        naw.Gender = null;
        naw.Prefix = null;
        Assert.Equal("Geachte Dijk", naw.SalutationDutch());
        Assert.Equal("J. Dijk", naw.NawFormal());
        // aanhef_informeel greets by first names. When they are blank it falls back to a formal
        // greeting with initials.
        Assert.Equal("Beste Jan", new NawPersonModel { FirstNames = "Jan", Initials = "J.", Surname = "Dijk" }.aanhef_informeel);
        Assert.Equal("Beste heer/mevrouw J. Dijk", new NawPersonModel { FirstNames = " ", Initials = "J.", Surname = "Dijk" }.aanhef_informeel);
        Assert.Contains("van der", NawPrefixDutch.NL);
        Assert.All(NawPrefixDutch.NL, p => Assert.Equal(p.ToLowerInvariant(), p));
    }

    [Fact]
    public void EmailExtensionsKeepOneDefault()
    {
        List<NawEmailModel> list = new() { new() { Email = "a@x.nl", IsDefault = true }, new() { Email = "b@x.nl", IsDefault = true } };
        // An address that differs only by case is not appended: the list keeps two entries, and
        // the matching entry becomes the only default.
        list.AddAsDefault("B@X.NL");
        Assert.Equal(new bool?[] { false, true }, list.Select(e => e.IsDefault));
        // A new address is appended as the default, and every earlier flag becomes false rather
        // than null.
        list.AddAsDefault("c@x.nl");
        Assert.Equal(new bool?[] { false, false, true }, list.Select(e => e.IsDefault));
        Assert.Equal("c@x.nl", list.GetDefault().Email);
        list.SetDefault(list[0]);
        Assert.Equal(new bool?[] { true, false, false }, list.Select(e => e.IsDefault));
        // This model has the same address as the first entry but is not in the list, so the test
        // expects membership not to be decided by address alone. Assert.Throws requires exactly
        // Exception, not a subclass.
        Assert.Throws<Exception>(() => list.SetDefault(new NawEmailModel { Email = "a@x.nl" }));

        // GetDefault skips a flagged entry whose address is empty and falls back to the entry that
        // has an address. An empty list gives null.
        Assert.Equal("b@x.nl", new List<NawEmailModel> { new() { Email = "", IsDefault = true }, new() { Email = "b@x.nl" } }.GetDefault().Email);
        Assert.Null(new List<NawEmailModel>().GetDefault());
        Assert.Equal("x@x.nl", new NawRecord { EmailAddresses = new() { new() { Email = "x@x.nl" } } }.GetDefaultEmail().Email);
    }

    [Fact]
    public void CombineJoinsListsWithoutRepeats()
    {
        List<NawEmailModel> mails = new List<NawEmailModel> { new() { Id = 1, Email = "a@x.nl" }, new() { Id = 2, Email = "b@x.nl" } }
            .Combine(new() { new() { Id = 3, Email = "A@x.nl", IsDefault = true }, new() { Id = 4, Email = "c@x.nl", IsDefault = true } });
        // Combine keeps the first occurrence of each address, comparing without case, first list
        // before second, and clears every Id. Here the first entry ends up true and the others
        // null rather than false.
        Assert.Equal(new[] { "a@x.nl", "b@x.nl", "c@x.nl" }, mails.Select(m => m.Email));
        Assert.Equal(new bool?[] { true, null, null }, mails.Select(m => m.IsDefault));
        Assert.All(mails, m => Assert.Null(m.Id));
        // When both lists bring a default, only one survives.
        mails = new List<NawEmailModel> { new() { Email = "a@x.nl", IsDefault = true } }.Combine(new() { new() { Email = "b@x.nl", IsDefault = true } });
        Assert.Single(mails, m => m.IsDefault == true);
        // An empty list combined with null gives null. Null combined with a list, or a list
        // combined with an empty one, keeps that list's own flags.
        Assert.Null(new List<NawEmailModel>().Combine(null));
        List<NawEmailModel> withDefault = new() { new() { Email = "r1@x.nl" }, new() { Email = "r2@x.nl", IsDefault = true } };
        Assert.Equal(new bool?[] { null, true }, ((List<NawEmailModel>)null).Combine(withDefault).Select(m => m.IsDefault));
        Assert.Equal(new bool?[] { null, true }, withDefault.Combine(new()).Select(m => m.IsDefault));

        // Phones de-duplicate by number: the kept entry retains FkRole 5 and the added one has
        // none. Ids are cleared, and with no flag set GetDefault gives the first number.
        List<NawPhonenumberModel> phones = new List<NawPhonenumberModel> { new() { Id = 1, FkRole = 5, Phonenumber = "+31201234567" } }
            .Combine(new() { new() { Phonenumber = "+31201234567" }, new() { Phonenumber = "+31612345678" } });
        Assert.Equal(new[] { "+31201234567", "+31612345678" }, phones.Select(p => p.Phonenumber));
        Assert.Equal(new uint?[] { 5, null }, phones.Select(p => p.FkRole));
        Assert.All(phones, p => Assert.Null(p.Id));
        Assert.Equal("+31201234567", phones.GetDefault().Phonenumber);

        // SimpleNawModel entries de-duplicate by Id, and the entry without an Id is dropped,
        // leaving 1 and 2.
        List<SimpleNawModel> related = new List<SimpleNawModel> { new() { Id = 1 } }.Combine(new() { new() { Id = 1 }, new() { Id = 2 }, new() { Name = "no id" } });
        Assert.Equal(new uint?[] { 1, 2 }, related.Select(r => r.Id));
    }

    [Fact]
    public void DerivedMembersOfNawModel()
    {
        NawRecord contact = new() { Nawtype = SrvNawNawtype.contact, FkIso3166 = 528, FkBirthCountry = 528, BirthDay = new DateTime(1980, 1, 2) };
        Assert.Equal("Netherlands", contact.Country);
        Assert.Equal("Netherlands", contact.BirthCountry);
        Assert.True(contact.HasBirthDay);
        contact.BirthDay = null;
        contact.FkIso3166 = 999999;
        Assert.False(contact.HasBirthDay);
        // BirthCountry is expected to be null here although FkBirthCountry still holds the same
        // key, so it depends on more than that key.
        Assert.Null(contact.BirthCountry);
        Assert.Null(contact.Country);
        NawRecord organisation = new() { Nawtype = SrvNawNawtype.organisation, FkBirthCountry = 528, BirthDay = new DateTime(1980, 1, 2) };
        // For an organisation, HasBirthDay and BirthCountry are null even when both underlying
        // values are set.
        Assert.Null(organisation.HasBirthDay);
        Assert.Null(organisation.BirthCountry);

        organisation.EmailAddresses = new() { new() { Email = "a@x.nl" }, new() { Email = "b@x.nl", IsDefault = true } };
        organisation.InvoiceEmail = "f@x.nl";
        organisation.Phonenumbers = new() { new() { Phonenumber = "+31201234567" } };
        // The default address comes first, then the other addresses, then the invoice address.
        // Empty lists give null, not an empty array.
        Assert.Equal(new[] { "b@x.nl", "a@x.nl", "f@x.nl" }, organisation.SearchEmailAddresses);
        Assert.Equal(new[] { "+31201234567" }, organisation.SearchPhonenumbers);
        Assert.Null(new NawRecord { EmailAddresses = new() }.SearchEmailAddresses);
        Assert.Null(new NawRecord { Phonenumbers = new() }.SearchPhonenumbers);
    }

    [Fact]
    public void KeysGiveTheirLabels()
    {
        // The attribute, the request helper and the resource class are all expected to give the
        // same English labels.
        Assert.Equal("Surname", new NawTranslateAttribute(NawTranslation.NawSurname).DisplayName);
        Assert.Equal("Country", new NawTranslateAttribute(NawTranslation.NawCountry).DisplayName);
        Assert.Equal("Surname", TestHost.Request.NawTranslate(NawTranslation.NawSurname));
        Assert.Equal("Phone number", TestHost.Request.NawTranslate(NawTranslation.NawPhone));
        Assert.Equal("Surname", Resources.NawTranslation.naw_surname);
        Assert.Equal("Invalid e-mail address", Resources.NawTranslation.error_invalid_email);
    }

    [Fact]
    public void SimilarityPercentages()
    {
        // The edit distance from kitten to sitting is 3 and the longer word has 7 letters, so 100
        // × (1 − 3/7) ≈ 57.14. A case difference alone costs one edit in three letters, so the
        // measure is case-sensitive.
        Assert.Equal(100 * (1 - 3.0 / 7), CalculateLevenshteinDistanceSimilarity("kitten", "sitting"), 6);
        Assert.Equal(100, CalculateLevenshteinDistanceSimilarity("Jan", "Jan"));
        Assert.Equal(100 * (1 - 1.0 / 3), CalculateLevenshteinDistanceSimilarity("Jan", "jan"), 6);
        // The test expects 200/3 ≈ 66.67 for two words shared out of three distinct ones, 100 when
        // only repetition and order differ, and 0 when no word is shared.
        Assert.Equal(200.0 / 3, CalculateSimilarityAccardSimilarity("Jan de Vries", "Jan Vries"), 6);
        Assert.Equal(100, CalculateSimilarityAccardSimilarity("Jan Jan Vries", "Vries Jan"));
        Assert.Equal(0, CalculateSimilarityAccardSimilarity("Jan", "Piet"));
    }

    [Fact]
    public void MailModelJsonEncryptsIds()
    {
        SendInlineEmailModel mail = new() { FkActivity = 5, FkEntity = 7, FkEntities = new() { 1, 2, 3 }, Subject = "Hi", To = new() { new SendNawEmailModel("jan@x.nl") } };
        string json = JsonConvert.SerializeObject(mail);
        JObject o = JObject.Parse(json);
        // Each id must appear under a short key as a JSON string that differs from its plain form,
        // with the id list encoded as one string. The original property names must be absent.
        foreach ((string key, string plain) in new[] { ("a", "5"), ("s", "7"), ("sss", "[1,2,3]") })
        {
            Assert.Equal(JTokenType.String, o[key].Type);
            Assert.NotEqual(plain, (string)o[key]);
        }
        Assert.All(new[] { "FkActivity", "FkEntity", "FkEntities" }, k => Assert.Null(o[k]));
        // Deserialising the same text must restore the plain numbers, so the encoding has to
        // round-trip through Json.NET.
        SendInlineEmailModel back = JsonConvert.DeserializeObject<SendInlineEmailModel>(json);
        Assert.Equal(5u, back.FkActivity);
        Assert.Equal(7u, back.FkEntity);
        Assert.Equal(new uint[] { 1, 2, 3 }, back.FkEntities);
    }
}
