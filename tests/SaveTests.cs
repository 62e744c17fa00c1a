/*
 * Integration tests for saving and reading NAW records through INawHelper. They check what is
 * stored for contacts and their phone, email, tag and company lists, and what is logged: thread
 * events on the record's message thread, related-record events on linked organisations and
 * mutation log entries. Tests also cover saving inside a caller's transaction, unchanged resaves,
 * removal rules for dropped list items, default email handling, lookups by id, search, email and
 * customer number, and refusal of duplicate customer and creditor numbers. The final test covers
 * the customer number validator on its own.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using QuaraNo.NawHelper.Thread;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.NawHelper.Tests;

public class SaveTests
{
    private static INawHelper Naw => TestHost.Naw;

    /// <summary>
    /// Resolves the record's thread with the request's account, collects the ids of all its events,
    /// then loads the TEvent rows whose given foreign key field matches those event ids. One helper
    /// serves both record-level and related-record event tables.
    /// </summary>
    private static List<TEvent> Events<TEvent>(uint nawId, EntityField fkThreadEvent) where TEvent : EntityBase, new()
    {
        using EntityHelper h = EntityHelper.Create();
        using NawMessageThreadContext thread = TestHost.Services.GetRequiredService<NawMessageThreadService>().GetThread(h, TestHost.Request.Account, nawId);
        List<uint> events = h.FetchCollection<MsgThreadEventEntity>(MsgThreadEventFields.FkThread == thread.msgThread.Id).Select(e => e.Id).ToList();
        return h.FetchCollection<TEvent>(fkThreadEvent == events);
    }

    /// <summary>
    /// Returns the type of each mutation log row whose FkMutation equals the record id, in the
    /// order the fetch returns them.
    /// </summary>
    private static List<TypeOfMutation> Mutations(uint nawId)
    {
        using EntityHelper h = EntityHelper.Create();
        return h.FetchCollection<MutationLogEntity>(MutationLogFields.FkMutation == nawId).Select(m => m.TypeOfMutation).ToList();
    }

    /// <summary>
    /// Builds a contact with two phones in different notations, the first with role 1, and two
    /// emails, the first default with role 2. It also adds two unique tags and, optionally, one
    /// company link. It then saves the contact so tests start from a fully populated record.
    /// </summary>
    private static NawRecord SavedContact(string surname, NawRecord organisation = null)
    {
        NawRecord contact = TestHost.Contact(surname, "J.", "Jan");
        contact.Prefix = "van";
        contact.Phonenumbers = new() { new() { Phonenumber = "06 12345678", FkRole = 1 }, new() { Phonenumber = "+31 20 123 4567" } };
        contact.EmailAddresses = new() { new() { Email = surname + "@a.example", IsDefault = true, FkRole = 2 }, new() { Email = surname + "@b.example" } };
        contact.Tags = new() { TestHost.Unique("t"), TestHost.Unique("t") };
        if (organisation != null) contact.Companies = new() { new() { Id = organisation.Id } };
        return TestHost.Save(contact);
    }

    [Fact]
    public void SaveStoresTheContactWithItsListsAndLogsIt()
    {
        string surname = TestHost.Unique("Dijk");
        NawRecord organisation = TestHost.Save(TestHost.Organisation(TestHost.Unique("Org")));
        NawRecord saved = SavedContact(surname, organisation);

        // The stored display name is composed as first name, initials in parentheses, prefix and
        // surname.
        Assert.Equal("Jan (J.) van " + surname, saved.Name);
        // Both phone notations are stored as +31 numbers: "06 12345678" becomes "+31612345678" and
        // "+31 20 123 4567" becomes "+31201234567".
        Assert.Equal(new[] { "+31201234567", "+31612345678" }, saved.Phonenumbers.Select(p => p.Phonenumber).OrderBy(p => p));
        Assert.Equal(surname + "@a.example", saved.EmailAddresses.Single(e => e.IsDefault == true).Email);
        Assert.Equal((1u, 2u), (saved.Phonenumbers.Single(p => p.Phonenumber == "+31612345678").FkRole, saved.EmailAddresses.Single(e => e.IsDefault == true).FkRole));
        Assert.Equal(2, saved.EmailAddresses.Count);
        Assert.Equal(2, saved.Tags.Count);
        Assert.Equal(organisation.Id, Assert.Single(saved.Companies).Id);
        // With no source given, the record gets the default NAW source.
        Assert.Equal(NawHelper<NawRecord>.DefaultNawSource, saved.Source);

        // Changing one field and saving again must add an Update event after the Insert event and
        // an Update mutation after the Insert mutation.
        saved.City = "Utrecht";
        Naw.Save(TestHost.Request, saved);

        Assert.Equal(new MsgThreadSrvNawState?[] { MsgThreadSrvNawState.Insert, MsgThreadSrvNawState.Update },
            Events<MsgThreadSrvNawEntity>(saved.Id.Value, MsgThreadSrvNawFields.FkThreadEvent).OrderBy(e => e.Id).Select(e => e.State));
        // Linking the contact writes a single Add entry on the organisation's thread and logs an
        // Update mutation for the organisation.
        Assert.Equal(MsgThreadSrvNawRelatedState.Add, Assert.Single(Events<MsgThreadSrvNawRelatedEntity>(organisation.Id.Value, MsgThreadSrvNawRelatedFields.FkThreadEvent)).State);
        Assert.Equal(new[] { TypeOfMutation.Insert, TypeOfMutation.Update }, Mutations(saved.Id.Value));
        Assert.Contains(TypeOfMutation.Update, Mutations(organisation.Id.Value));
    }

    [Fact]
    public void SaveOverloadsWithAHelperSaveInTheCallersTransaction()
    {
        using EntityHelper h = EntityHelper.Create();
        // Both saves run inside this open transaction. The first also passes an explicit source,
        // which must end up on the record.
        h.Transaction();
        INawModel saved = Naw.Save(TestHost.Request, h, TestHost.Contact(TestHost.Unique("Tx")), "Import");
        Assert.Equal("Import", saved.Source);
        Assert.NotNull(Naw.Save(TestHost.Request, h, TestHost.Contact(TestHost.Unique("Tx"))).Id);
        // Disposing the helper without committing is expected to undo the saves, so the record can
        // no longer be found.
        h.Dispose();
        Assert.Null(Naw.GetDetails(saved.Id));
    }

    [Fact]
    public void ASaveWithNothingChangedLeavesNoTrace()
    {
        NawRecord saved = SavedContact(TestHost.Unique("Same"));
        // Counts the events before an unchanged resave; the count and the mutation log must stay
        // the same afterwards.
        int events = Events<MsgThreadSrvNawEntity>(saved.Id.Value, MsgThreadSrvNawFields.FkThreadEvent).Count;

        Naw.Save(TestHost.Request, saved);

        Assert.Equal(events, Events<MsgThreadSrvNawEntity>(saved.Id.Value, MsgThreadSrvNawFields.FkThreadEvent).Count);
        Assert.Equal(new[] { TypeOfMutation.Insert }, Mutations(saved.Id.Value));
    }

    [Fact]
    public void DroppedNumbersAreSoftRemovedAndDroppedAddressesDeleted()
    {
        NawRecord saved = SavedContact(TestHost.Unique("Drop"));
        // Drops the second phone and the second email before saving again.
        saved.Phonenumbers.RemoveAt(1);
        saved.EmailAddresses.RemoveAt(1);

        NawRecord again = (NawRecord)Naw.Save(TestHost.Request, saved);

        Assert.Single(again.Phonenumbers);
        Assert.Single(again.EmailAddresses);
        using EntityHelper h = EntityHelper.Create();
        List<SrvNawPhoneEntity> phones = h.FetchCollection<SrvNawPhoneEntity>(SrvNawPhoneFields.FkSrvNaw == saved.Id);
        // The dropped phone stays as a row with DateRemoved set, while the dropped email row is
        // gone entirely.
        Assert.Equal(2, phones.Count);
        Assert.Single(phones, p => p.DateRemoved != null);
        Assert.Single(h.FetchCollection<SrvNawEmailEntity>(SrvNawEmailFields.FkSrvNaw == saved.Id));
    }

    [Fact]
    public void OnlyTheFirstAddressMarkedDefaultStaysDefault()
    {
        NawRecord contact = TestHost.Contact(TestHost.Unique("Def"));
        // Two addresses are marked default; only the first of them, "a", may keep the flag.
        contact.EmailAddresses = new() { new() { Email = "a@x.example", IsDefault = true }, new() { Email = "b@x.example" }, new() { Email = "c@x.example", IsDefault = true } };

        NawRecord saved = TestHost.Save(contact);

        Assert.Equal("a@x.example", Assert.Single(saved.EmailAddresses, e => e.IsDefault == true).Email);
        // Moving the flag to "b" and saving must leave "b" as the single default.
        saved.EmailAddresses.ForEach(e => e.IsDefault = e.Email == "b@x.example");
        Assert.Equal("b@x.example", Assert.Single(((NawRecord)Naw.Save(TestHost.Request, saved)).EmailAddresses, e => e.IsDefault == true).Email);
    }

    [Fact]
    public void ReadingGivesTheRecordByEachKey()
    {
        string surname = TestHost.Unique("Read");
        NawRecord organisation = TestHost.Save(TestHost.Organisation(TestHost.Unique("Org")));
        NawRecord saved = SavedContact(surname, organisation);
        NawRecord other = TestHost.Save(TestHost.Organisation(TestHost.Unique("Org")));
        saved.Companies.Add(new() { Id = other.Id });
        // Random eight-digit customer number, so the lookup by customer number below can find this
        // record.
        saved.CustomerNumber = (uint)Random.Shared.Next(10000000, 99999999);
        Naw.Save(TestHost.Request, saved);

        using EntityHelper h = EntityHelper.Create();
        NawRecord details = (NawRecord)Naw.GetDetails(h, saved.Id);
        // Details include both linked organisations, the two phones and the two tags.
        Assert.Equal(new[] { organisation.Id, other.Id }, details.Companies.Select(c => c.Id).OrderBy(i => i));
        Assert.Equal(2, details.Phonenumbers.Count);
        Assert.Equal(2, details.Tags.Count);
        Assert.Equal(saved.Id, Naw.GetDetailsSearch(h, saved.Id).Id);
        Assert.Equal(saved.Id, Assert.Single(Naw.GetNawDetailsByEmail(h, surname + "@b.example")).Id);
        Assert.Equal(saved.Id, TestHost.Services.GetRequiredService<NawRecordHelper>().GetDetailsByCustomerNumber(h, saved.CustomerNumber.Value).Id);
        // Sorted by address, the "@a.example" email carries role 2 and the "@b.example" email has
        // no role.
        Assert.Equal(new uint?[] { 2, null }, Naw.GetNawEmailDetails(h, saved.Id.Value).OrderBy(e => e.Email).Select(e => e.FkRole));
        // A null id and an unknown id both give null rather than throwing.
        Assert.Null(Naw.GetDetails(null));
        Assert.Null(Naw.GetDetails(h, uint.MaxValue));
    }

    [Fact]
    public void CompanyEntriesThatAreNoOrganisationAreSkipped()
    {
        NawRecord organisation = TestHost.Save(TestHost.Organisation(TestHost.Unique("Org")));
        NawRecord person = TestHost.Save(TestHost.Contact(TestHost.Unique("Person")));
        NawRecord contact = TestHost.Contact(TestHost.Unique("Skip"));
        // Four company entries: an unknown id, a person, an entry without id and the real
        // organisation. Only the organisation must remain after saving.
        contact.Companies = new() { new() { Id = uint.MaxValue }, new() { Id = person.Id }, new() { Name = "No id" }, new() { Id = organisation.Id } };

        NawRecord saved = TestHost.Save(contact);

        Assert.Equal(organisation.Id, Assert.Single(saved.Companies).Id);
    }

    [Fact]
    public void NumbersHeldByAnotherActiveRecordAreRefused()
    {
        // One random number is used as both customer and creditor number on the same record.
        uint number = (uint)Random.Shared.Next(10000000, 99999999);
        NawRecord first = TestHost.Contact(TestHost.Unique("Num"));
        first.CustomerNumber = number;
        first.CreditorNumber = number;
        first = TestHost.Save(first);
        using EntityHelper h = EntityHelper.Create();

        // With no record excluded, the number is found. When the owning record itself is excluded,
        // it is not. A null number is never reported as existing.
        Assert.True(Naw.CustomerNumberExists(h, null, number));
        Assert.True(Naw.CreditorNumberExists(h, null, number));
        Assert.False(Naw.CustomerNumberExists(h, first.Id, number));
        Assert.False(Naw.CreditorNumberExists(h, first.Id, number));
        Assert.False(Naw.CustomerNumberExists(h, null, null));
        Assert.False(Naw.CreditorNumberExists(h, null, null));

        NawRecord second = TestHost.Contact(TestHost.Unique("Num"));
        second.CustomerNumber = number;
        // Saving a second active record with either number taken throws exactly Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => Naw.Save(TestHost.Request, second));
        second.CustomerNumber = null;
        second.CreditorNumber = number;
        Assert.Throws<Exception>(() => Naw.Save(TestHost.Request, second));

        // Once the owner is inactive, its numbers no longer count as taken, and the second record
        // saves.
        first.Inactive = true;
        Naw.Save(TestHost.Request, first);
        Assert.False(Naw.CustomerNumberExists(h, null, number));
        Assert.False(Naw.CreditorNumberExists(h, null, number));
        Assert.NotNull(Naw.Save(TestHost.Request, second).Id);
    }

    [Fact]
    public void CustomerNumbersHaveFiveToEightDigits()
    {
        // Five and eight digits are the accepted bounds; four, nine and null are rejected.
        Assert.True(Validators.CustomerNumber("12345"));
        Assert.True(Validators.CustomerNumber("12345678"));
        Assert.False(Validators.CustomerNumber("1234"));
        Assert.False(Validators.CustomerNumber("123456789"));
        Assert.False(Validators.CustomerNumber(null));
    }
}
