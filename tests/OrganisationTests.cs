/*
 * Integration tests for the organisation-side API: contact links with role and preferred email and
 * phone, ending and updating those links, company rooms, property sources and record message
 * threads. Each test builds its own organisation and contacts under unique names, so tests do not
 * depend on one another's data. Contacts are linked by saving the contact with a company entry.
 * The link's FkSrvNawRelated is then read back from the contacts overview and passed to the
 * update, remove and details calls. Thread assertions read the persisted thread events of the
 * organisation or the contact and the related rows attached to them.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using QuaraNo.NawHelper.Thread;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.NawHelper.Tests;

public class OrganisationTests
{
    private static NawRecordHelper Helper => TestHost.Services.GetRequiredService<NawRecordHelper>();
    private static NawMessageThreadService Threads => TestHost.Services.GetRequiredService<NawMessageThreadService>();

    /// <summary>
    /// Creates and saves a contact linked to the organisation with the given role. With two emails,
    /// index 1 becomes the default, so the second address is preferred. With one email or none, no
    /// address is marked default. Phones get no preference here.
    /// </summary>
    private static NawRecord Linked(NawRecord organisation, string role, string[] emails = null, string[] phones = null)
    {
        NawRecord contact = TestHost.Contact(TestHost.Unique("c"));
        contact.EmailAddresses = (emails ?? []).Select((e, i) => new NawEmailModel { Email = e, IsDefault = i == 1 }).ToList();
        contact.Phonenumbers = (phones ?? []).Select(p => new NawPhonenumberModel { Phonenumber = p }).ToList();
        contact.Companies = [new NawRelatedCompanyModel { Id = organisation.Id, Role = role }];
        return TestHost.Save(contact);
    }

    /// <summary>
    /// Saves a new organisation with a unique name so each test starts with an organisation that
    /// has no contacts or rooms.
    /// </summary>
    private static NawRecord Org() => TestHost.Save(TestHost.Organisation(TestHost.Unique("o")));

    /// <summary>
    /// Two distinct addresses per call, so repeated runs never reuse an address from earlier data.
    /// </summary>
    private static string[] Emails() => [TestHost.Unique("a") + "@x.nl", TestHost.Unique("b") + "@x.nl"];

    /// <summary>
    /// A null id asks CompanyRoomSave to create a room; an existing id asks it to update that room.
    /// The returned model is what the tests compare against.
    /// </summary>
    private static NawRoomModel Room(uint? id, uint? owner, string label, uint? capacity = null) =>
        TestHost.Naw.CompanyRoomSave(TestHost.Request, new NawRoomModel { Id = id, FkSrvNaw = owner, Label = label, Capacity = capacity });

    /// <summary>
    /// Removes one organisation-contact link, identified by the organisation id and the link's
    /// FkSrvNawRelated rather than by the contact id.
    /// </summary>
    private static bool Remove(NawRecord organisation, uint? link) =>
        TestHost.Naw.ContactRemove(TestHost.Request, new NawCompanyRelatedModel { Id = organisation.Id, FkSrvNawRelated = link });

    /// <summary>
    /// A null includeHistory is passed through as is, so tests can compare unset, false and true
    /// filters.
    /// </summary>
    private static List<NawCompanyRelatedProjectorModel> Contacts(uint? fkNaw, bool? includeHistory) =>
        TestHost.Naw.OverviewContacts(TestHost.Request, new NawContactAutoloadModel { FkNaw = fkNaw, Filter = new() { IncludeHistory = includeHistory } });

    /// <summary>
    /// Loads the thread of the given record, then every event on it, then every related-record row
    /// attached to each event. The result is flattened into one list so a test can look for link
    /// add, update or delete entries on either side of a link.
    /// </summary>
    private static List<MsgThreadSrvNawRelatedEntity> RelatedEvents(uint fkNaw)
    {
        using NawMessageThreadContext thread = Threads.GetThread(NawHost.SystemAccount, fkNaw);
        using EntityHelper h = EntityHelper.Create();
        return h.FetchCollection<MsgThreadEventEntity>(MsgThreadEventFields.FkThread == thread.msgThread.Id)
            .SelectMany(e => h.FetchCollection<MsgThreadSrvNawRelatedEntity>(MsgThreadSrvNawRelatedFields.FkThreadEvent == e.Id)).ToList();
    }

    [Fact]
    public void OverviewContacts_ListsContactWithPreferredEmailAndPhone()
    {
        NawRecord organisation = Org();
        // Two phones and two emails let the test check that the overview narrows each list to the
        // preferred entry.
        NawRecord contact = Linked(organisation, "Director", Emails(), ["0201234567", "0612345678"]);

        // Without a history filter, the fresh link must be the only row and must be active.
        NawCompanyRelatedProjectorModel row = Assert.Single(Contacts(organisation.Id, null));
        Assert.Equal(contact.Id, row.Id);
        Assert.Equal("Director", row.Role);
        Assert.False(row.Inactive);
        // The overview row carries exactly one email, and it is the address that was saved as
        // default: the second one, per Linked.
        Assert.Equal(contact.EmailAddresses.Single(e => e.IsDefault == true).Email, Assert.Single(row.Email).Email);
        // The single phone in the row is the preferred phone, even though the contact has two.
        Assert.Equal(row.FkPreferredPhone, Assert.Single(row.Phone).Id);
        Assert.NotNull(row.FkSrvNawRelated);
    }

    [Fact]
    public void ContactRemove_EndsLinkOnBothThreadsAndHidesItUnlessIncludeHistory()
    {
        NawRecord organisation = Org();
        NawRecord open = Linked(organisation, "Open");
        NawRecord ended = Linked(organisation, "Ended");
        // The link id of the contact to end is taken from the overview, because Remove needs the
        // link rather than the contact.
        Assert.True(Remove(organisation, Contacts(organisation.Id, null).Single(r => r.Id == ended.Id).FkSrvNawRelated));

        // Both IncludeHistory false and no filter at all must hide the ended link and leave only
        // the open one.
        Assert.Equal([open.Id], Contacts(organisation.Id, false).Select(r => r.Id));
        Assert.Equal([open.Id], TestHost.Naw.OverviewContacts(TestHost.Request, new NawContactAutoloadModel { FkNaw = organisation.Id }).Select(r => r.Id));
        // With history, the ended link comes back but is flagged Inactive, while the open link
        // stays active.
        List<NawCompanyRelatedProjectorModel> all = Contacts(organisation.Id, true);
        Assert.Equal(2, all.Count);
        Assert.True(all.Single(r => r.Id == ended.Id).Inactive);
        Assert.False(all.Single(r => r.Id == open.Id).Inactive);
        // After removal the contact's own details list no companies. The null check accepts either
        // an empty or a missing list.
        Assert.Empty(TestHost.Naw.GetDetails(ended.Id).Companies ?? []);
        // Ending a link writes exactly one Delete entry on the organisation's thread naming the
        // contact. The next line checks the mirror entry on the contact's thread naming the
        // organisation.
        Assert.Single(RelatedEvents(organisation.Id.Value), e => e.State == MsgThreadSrvNawRelatedState.Delete && e.FkSrvNawContact == ended.Id);
        Assert.Single(RelatedEvents(ended.Id.Value), e => e.State == MsgThreadSrvNawRelatedState.Delete && e.FkSrvNawOrganisation == organisation.Id);
    }

    [Fact]
    public void ContactUpdate_ChangesRoleAndPreferencesAndLogsOnBothThreads()
    {
        NawRecord organisation = Org();
        NawRecord contact = Linked(organisation, "Old", Emails(), ["0201234567", "0612345678"]);
        NawCompanyRelatedProjectorModel row = Contacts(organisation.Id, null).Single();
        // The non-default email and the phone that is not currently preferred become the new
        // preferences, so the update visibly changes both.
        uint? otherEmail = contact.EmailAddresses.Single(e => e.IsDefault != true).Id;
        uint? otherPhone = contact.Phonenumbers.Single(p => p.Id != row.FkPreferredPhone).Id;

        NawCompanyRelatedModel updated = TestHost.Naw.ContactUpdate(TestHost.Request, new NawCompanyRelatedModel
        {
            Id = organisation.Id, FkSrvNawRelated = row.FkSrvNawRelated, Role = "New", FkPreferredEmail = otherEmail, FkPreferredPhone = otherPhone,
        });

        Assert.Equal(contact.Id, updated.Id);
        Assert.Equal("New", updated.Role);
        row = Contacts(organisation.Id, null).Single();
        // The overview must reflect the new role and both new preferences after re-reading.
        Assert.Equal(("New", otherEmail, otherPhone), (row.Role, row.FkPreferredEmail, row.FkPreferredPhone));
        Assert.Equal(otherEmail, Assert.Single(row.Email).Id);
        Assert.Equal(otherPhone, Assert.Single(row.Phone).Id);
        // Both sides of the link must get exactly one Update entry carrying the same link,
        // organisation, contact and new preferred email.
        foreach (uint id in new[] { organisation.Id.Value, contact.Id.Value })
        {
            MsgThreadSrvNawRelatedEntity e = Assert.Single(RelatedEvents(id), e => e.State == MsgThreadSrvNawRelatedState.Update);
            Assert.Equal((row.FkSrvNawRelated, organisation.Id, contact.Id, otherEmail), (e.FkSrvNawRelated, e.FkSrvNawOrganisation, e.FkSrvNawContact, e.FkPreferredEmail));
        }
    }

    [Fact]
    public void ContactUpdate_ChangesOnlyTheGivenLinkOfAContactWithTwoOrganisations()
    {
        NawRecord first = Org();
        NawRecord second = Org();
        NawRecord contact = TestHost.Contact(TestHost.Unique("c"));
        // One contact linked to two organisations with different roles, so a change to one link
        // can be told apart from the other.
        contact.Companies = [new NawRelatedCompanyModel { Id = first.Id, Role = "First" }, new NawRelatedCompanyModel { Id = second.Id, Role = "Second" }];
        TestHost.Save(contact);
        uint? link = Contacts(second.Id, null).Single().FkSrvNawRelated;

        // The organisation id together with the link id picks which of the contact's two links is
        // changed.
        NawCompanyRelatedModel updated = TestHost.Naw.ContactUpdate(TestHost.Request, new NawCompanyRelatedModel { Id = second.Id, FkSrvNawRelated = link, Role = "Changed" });

        Assert.Equal((link, "Changed"), (updated.FkSrvNawRelated, updated.Role));
        Assert.Equal("Changed", Contacts(second.Id, null).Single().Role);
        // The link to the first organisation keeps its original role.
        Assert.Equal("First", Contacts(first.Id, null).Single().Role);
    }

    [Fact]
    public void OrganisationContacts_RejectMissingIds()
    {
        NawRecord organisation = Org();
        Linked(organisation, "Member");
        uint? link = Contacts(organisation.Id, null).Single().FkSrvNawRelated;

        // A missing organisation id makes the overview throw, even with history included.
        Assert.ThrowsAny<Exception>(() => Contacts(null, true));
        // An update without the organisation id and a remove without a model both fail with
        // ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => TestHost.Naw.ContactUpdate(TestHost.Request, new NawCompanyRelatedModel { FkSrvNawRelated = link }));
        Assert.Throws<ArgumentNullException>(() => TestHost.Naw.ContactRemove(TestHost.Request, null));
        // uint.MaxValue stands for a link id that does not exist; the expected message is checked
        // exactly.
        Assert.Equal("Relation not found", Assert.ThrowsAny<Exception>(() => Remove(organisation, uint.MaxValue)).Message);
        // None of the rejected calls may have ended the existing link.
        Assert.Single(Contacts(organisation.Id, false));
    }

    [Fact]
    public void ContactDetails_GivesLinkWithAllEmailsAndCurrentPhones()
    {
        NawRecord organisation = Org();
        NawRecord contact = Linked(organisation, "Member", Emails(), ["0201234567", "0612345678"]);
        // Drops the first phone and saves again, so the details must show only the phone that
        // remains current.
        contact.Phonenumbers.RemoveAt(0);
        TestHost.Save(contact);
        uint? link = Contacts(organisation.Id, null).Single().FkSrvNawRelated;

        NawCompanyRelatedProjectorModel details = TestHost.Naw.ContactDetails(TestHost.Request, link.Value);
        Assert.Equal((contact.Id, "Member", link), (details.Id, details.Role, details.FkSrvNawRelated));
        // Details list every email, not just the preferred one. Both sides are sorted so storage
        // order does not matter.
        Assert.Equal(contact.EmailAddresses.Select(e => e.Email).Order(), details.Email.Select(e => e.Email).Order());
        Assert.Equal([contact.Phonenumbers.Single().Id], details.Phone.Select(p => p.Id));

        using EntityHelper h = EntityHelper.Create();
        // Looking up the relation by contact id must give the same link and role as the link-based
        // details.
        NawCompanyRelatedModel relation = Helper.CompanyRelationContactDetails(h, contact.Id.Value);
        Assert.Equal((contact.Id, link, "Member"), (relation.Id, relation.FkSrvNawRelated, relation.Role));
    }

    [Fact]
    public void CompanyRooms_AreSavedListedByLabelReadAndSoftDeleted()
    {
        NawRecord organisation = Org();
        // The hall is created before the room but labelled later, so the overview order shows
        // sorting by label rather than by creation.
        NawRoomModel hall = Room(null, organisation.Id, "B hall", 10);
        NawRoomModel room = Room(null, organisation.Id, "A room", 4);

        // Updates the hall's label and capacity in place; the id and owner must stay the same.
        NawRoomModel updated = Room(hall.Id, organisation.Id, "C hall", 12);
        Assert.Equal((hall.Id, "C hall", (uint?)12, organisation.Id), (updated.Id, updated.Label, updated.Capacity, updated.FkSrvNaw));
        // "A room" sorts before "C hall", even though it was saved second.
        Assert.Equal(["A room", "C hall"], TestHost.Naw.CompanyRoomsOverview(organisation.Id.Value).Select(r => r.Label));
        Assert.Equal((uint?)4, Helper.CompanyRoomDetails(TestHost.Request, room.Id.Value).Capacity);

        // After deletion the room leaves the overview but can still be read by id, so the delete
        // is soft.
        Assert.True(TestHost.Naw.CompanyRoomDelete(TestHost.Request, room));
        Assert.Equal([hall.Id], TestHost.Naw.CompanyRoomsOverview(organisation.Id.Value).Select(r => r.Id));
        Assert.Equal("A room", Helper.CompanyRoomDetails(TestHost.Request, room.Id.Value).Label);
        // Deleting an unknown room id throws.
        Assert.ThrowsAny<Exception>(() => TestHost.Naw.CompanyRoomDelete(TestHost.Request, new NawRoomModel { Id = uint.MaxValue }));
    }

    [Fact]
    public void CompanyRoomSave_KeepsOwnerOnUpdateAndOverviewListsOneOrganisation()
    {
        NawRecord owner = Org();
        NawRecord other = Org();
        NawRoomModel room = Room(null, owner.Id, "Room");
        Room(null, other.Id, "Other");

        // Saving an existing room with another owner id leaves the original owner in place, so the
        // room appears only in its first owner's overview.
        Assert.Equal(owner.Id, Room(room.Id, other.Id, "Moved").FkSrvNaw);
        Assert.Equal(["Moved"], TestHost.Naw.CompanyRoomsOverview(owner.Id.Value).Select(r => r.Label));
        Assert.Equal(["Other"], TestHost.Naw.CompanyRoomsOverview(other.Id.Value).Select(r => r.Label));
    }

    [Fact]
    public void GetSource_CreatesLabelOnceAndCacheSourceSeesItAfterForceUpdate()
    {
        // The cache must exist before any source is created in this test.
        Assert.NotNull(TestHost.Naw.CacheSource);
        string label = TestHost.Unique("src");
        using EntityHelper h = EntityHelper.Create();
        SrvNawPropertySourceEntity source = Helper.GetSource(h, label);

        // A second lookup of the same label returns the existing source instead of creating a new
        // one. A different label creates a new source.
        Assert.Equal(source.Id, Helper.GetSource(h, label).Id);
        Assert.NotEqual(source.Id, Helper.GetSource(h, TestHost.Unique("src")).Id);
        // A label with a leading space and a long text must still resolve to one source across
        // repeated lookups.
        string longLabel = " " + TestHost.Unique("a label longer than its column ");
        Assert.Equal(Helper.GetSource(h, longLabel).Id, Helper.GetSource(h, longLabel).Id);
        // Null and empty labels create nothing and return null.
        Assert.Null(Helper.GetSource(h, null));
        Assert.Null(Helper.GetSource(h, ""));
        // The cache sees the new source only after ForceUpdate; it then maps the source id to its
        // label.
        Helper.ForceUpdate();
        Assert.Equal(label, TestHost.Naw.CacheSource[source.Id]);
    }

    [Fact]
    public void GetThread_GivesSavedRecordsThreadWithItsEvents()
    {
        // Saving a record gives it a persisted thread whose origin and origin id point at that
        // record.
        NawRecord contact = TestHost.Save(TestHost.Contact(TestHost.Unique("c")));
        using NawMessageThreadContext thread = Threads.GetThread(NawHost.SystemAccount, contact.Id);
        Assert.False(thread.msgThread.IsNew);
        Assert.Equal((Threads.Origin.Id, contact.Id), (thread.msgThread.FkOrigin, thread.msgThread.FkOriginId));

        using EntityHelper h = EntityHelper.Create();
        // A freshly saved record has exactly one event, and its record-level state is Insert.
        MsgThreadEventEntity saved = Assert.Single(h.FetchCollection<MsgThreadEventEntity>(MsgThreadEventFields.FkThread == thread.msgThread.Id));
        Assert.Equal(MsgThreadSrvNawState.Insert, h.FetchEntity<MsgThreadSrvNawEntity>(MsgThreadSrvNawFields.FkThreadEvent == saved.Id).State);
        using NawMessageThreadContext same = Threads.GetThread(h, NawHost.SystemAccount, contact.Id);
        Assert.Equal(thread.msgThread.Id, same.msgThread.Id);
    }

    [Fact]
    public void GetThread_GivesNewUnsavedThreadWithoutOrUnknownRecord()
    {
        MsgThreadOriginEntity origin = Threads.Origin;
        // The thread origin points at the srv_naw table and its id field.
        Assert.Equal(("srv_naw", "id"), (origin.TableName, origin.FieldName));
        using NawMessageThreadContext none = Threads.GetThread(NawHost.SystemAccount);
        using NawMessageThreadContext unknown = Threads.GetThread(NawHost.SystemAccount, uint.MaxValue);
        // Without a record, or with an unknown one, the thread is new and unsaved. It still
        // carries the origin and the requested id, or null when no id was given.
        Assert.True(none.msgThread.IsNew && unknown.msgThread.IsNew);
        Assert.Equal((origin.Id, (uint?)null), (none.msgThread.FkOrigin, none.msgThread.FkOriginId));
        Assert.Equal((origin.Id, (uint?)uint.MaxValue), (unknown.msgThread.FkOrigin, unknown.msgThread.FkOriginId));
    }
}
