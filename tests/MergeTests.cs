using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using QuaraNo.NawHelper.Thread;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.NawHelper.Tests;

/// <summary>
/// Every test creates its own records under names from TestHost.Unique. Pairs keeps only pairs that
/// hold one of the given ids, so rows left by other tests or earlier runs don't change the asserts.
/// </summary>
public class MergeTests
{
    private static NawRecordHelper Helper => TestHost.Services.GetRequiredService<NawRecordHelper>();

    private static uint New(NawRecord model) => TestHost.Save(model).Id!.Value;

    private static uint Person(string prefix) => New(Contact(TestHost.Unique(prefix)));

    private static uint Org(string prefix) => New(TestHost.Organisation(TestHost.Unique(prefix)));

    private static NawRecord Contact(string surname, DateTime? birthDay = null, bool inactive = false)
    {
        NawRecord model = TestHost.Contact(surname);
        model.BirthDay = birthDay;
        // An active contact leaves Inactive null rather than false.
        model.Inactive = inactive ? true : null;
        return model;
    }

    /// <summary>
    /// Both contacts get the same surname. Only the second can be made inactive.
    /// </summary>
    private static uint[] Twins(DateTime? born1 = null, DateTime? born2 = null, bool inactive = false)
    {
        string name = TestHost.Unique("Twin");
        return new[] { New(Contact(name, born1)), New(Contact(name, born2, inactive)) };
    }

    /// <summary>
    /// MatchNames scans every record, so only the pairs that contain at least one of ids are kept.
    /// </summary>
    private static List<NawDuplicationModel> Pairs(params uint[] ids) =>
        TestHost.Naw.MatchNames(new NawAutoloadModel()).Where(m => m.Naw.Any(ids.Contains)).ToList();

    /// <summary>
    /// Runs inside one transaction that is committed only at the end, so if anything throws,
    /// Dispose rolls the whole merge back. The details are folded left to right with Helper.Merge,
    /// so the first id's values win.
    /// </summary>
    private static NawRecord MergeFinal(params uint[] ids)
    {
        using EntityHelper h = EntityHelper.Create();
        h.Transaction();
        // The current records are read before the merge; they are the old rows that MergeFinal
        // deactivates.
        List<SimpleNawModel> current = Helper.FetchCurrentRecords(h, ids.Select(i => new SimpleNawModel { Id = i }).ToList());
        INawModel model = ids.Select(i => TestHost.Naw.GetDetails(h, i)).Aggregate(Helper.Merge);
        NawRecord merged = (NawRecord)TestHost.Naw.MergeFinal(h, TestHost.Request, model, current);
        h.Commit();
        return merged;
    }

    private static void SetHistory(uint id, uint? pkHistory)
    {
        using EntityHelper h = EntityHelper.Create();
        // Only PkHistory is set on the entity, so UpdateDirect writes only that column.
        h.UpdateDirect(new SrvNawEntity { PkHistory = pkHistory }, SrvNawFields.Id == id);
    }

    private static List<uint> EventIds(uint fkNaw)
    {
        using NawMessageThreadContext thread = TestHost.Services.GetRequiredService<NawMessageThreadService>().GetThread(NawHost.SystemAccount, fkNaw);
        // A new thread has no stored events, so no query is run.
        if (thread.msgThread.IsNew) return new();
        return thread.entityHelper.FetchCollection<MsgThreadEventEntity>(MsgThreadEventFields.FkThread == thread.msgThread.Id).Select(e => e.Id).ToList();
    }

    [Fact]
    public void MatchNames_ListsContactsWithTheSameNameAsOnePair()
    {
        uint[] twins = Twins();
        uint other = Person("Other");

        NawDuplicationModel pair = Assert.Single(Pairs(twins[0], twins[1], other));
        // Compared after sorting, so the order inside the pair doesn't matter. This relies on
        // twins[0] getting the lower id because it was saved first.
        Assert.Equal(twins, pair.Naw.OrderBy(i => i));
    }

    [Fact]
    public void MatchNames_SkipsDifferentBirthdaysNotEqualMarksInactiveAndOrganisations()
    {
        DateTime day = new(1980, 1, 1);
        uint[] born = Twins(day, day.AddYears(10));
        uint[] half = Twins(day);
        uint[] same = Twins(day, day);
        uint[] marked = Twins();
        uint[] sleeping = Twins(inactive: true);
        string org = TestHost.Unique("Org");
        uint[] orgs = { New(TestHost.Organisation(org)), New(TestHost.Organisation(org)) };
        using (EntityHelper h = EntityHelper.Create())
        {
            Assert.True(TestHost.Naw.AddNotEqual(h, marked[1], marked[0]));
        }

        // Birthdays ten years apart: not a pair.
        Assert.Empty(Pairs(born));
        // One birthday missing still gives a pair.
        Assert.Single(Pairs(half));
        Assert.Single(Pairs(same));
        // The not-equal mark removes the pair.
        Assert.Empty(Pairs(marked));
        // An inactive record is never paired.
        Assert.Empty(Pairs(sleeping));
        // Organisations with the same name are not listed.
        Assert.Empty(Pairs(orgs));
    }

    [Fact]
    public void AddNotEqual_RefusesNullOrSelf_AndIsMarkedAsEqualSeesBothOrders()
    {
        uint a = Person("Ne");
        uint b = Person("Ne");
        uint c = Person("Ne");
        using EntityHelper h = EntityHelper.Create();

        Assert.False(TestHost.Naw.AddNotEqual(h, null, a));
        Assert.False(TestHost.Naw.AddNotEqual(h, a, null));
        Assert.False(TestHost.Naw.AddNotEqual(h, a, a));
        // No not-equal row mentions a, so the refused calls wrote nothing.
        Assert.Equal(0, h.Count<SrvNawNotequalEntity>(SrvNawNotequalFields.FkSrvNawLeft == a | SrvNawNotequalFields.FkSrvNawRight == a));

        Assert.True(TestHost.Naw.AddNotEqual(h, b, a));
        // The mark added by AddNotEqual is reported by IsMarkedAsEqual in either argument order.
        Assert.True(TestHost.Naw.IsMarkedAsEqual(h, a, b));
        Assert.True(TestHost.Naw.IsMarkedAsEqual(h, b, a));
        Assert.False(TestHost.Naw.IsMarkedAsEqual(h, a, c));
    }

    [Fact]
    public void Merge_FirstWinsAndListsAreJoined()
    {
        NawRecord first = Contact("First");
        first.Tags = new() { "vip" };
        first.EmailAddresses = new() { new NawEmailModel { Id = 5, Email = "a@example.com" } };
        first.Comment = "one";
        NawRecord second = Contact("Second", new DateTime(1970, 5, 5));
        second.Id = 9;
        second.City = "Utrecht";
        second.BIC = "ABNANL2A";
        second.Blacklisted = true;
        second.Tags = new() { "VIP", "new" };
        second.EmailAddresses = new() { new NawEmailModel { Email = "A@example.com" }, new NawEmailModel { Email = "b@example.com" } };
        second.Comment = "two";

        INawModel merged = TestHost.Naw.Merge(first, second);

        // The merged model is a new record, so it has no id of either source.
        Assert.Null(merged.Id);
        Assert.Equal("First", merged.Surname);
        // Values empty on first are filled from second.
        Assert.Equal(("Utrecht", "ABNANL2A", true), (merged.City, merged.BIC, merged.Blacklisted));
        Assert.Equal(new DateTime(1970, 5, 5), merged.BirthDay);
        // "vip" and "VIP" count once, so the three tags give 2.
        Assert.Equal(2, merged.Tags.Count);
        Assert.Equal(new[] { "a@example.com", "b@example.com" }, merged.EmailAddresses.Select(e => e.Email));
        // Email ids are cleared, so the addresses are saved as new rows.
        Assert.All(merged.EmailAddresses, e => Assert.Null(e.Id));
        Assert.Contains("one", merged.Comment);
        Assert.Contains("two", merged.Comment);
    }

    [Fact]
    public void Merge_RefusesDifferentBirthdaysOrTypes()
    {
        // xUnit's Assert.Throws passes only for exactly Exception, not for a derived type.
        // Birthdays one day apart are already refused.
        Assert.Throws<Exception>(() => TestHost.Naw.Merge(Contact("A", new DateTime(1980, 1, 1)), Contact("A", new DateTime(1980, 1, 2))));
        Assert.Throws<Exception>(() => TestHost.Naw.Merge(Contact("A"), TestHost.Organisation("A")));
    }

    [Fact]
    public void MergeFinal_DeactivatesOldRecordsAndSavesTheMergedOne()
    {
        string name = TestHost.Unique("Merge");
        NawRecord first = Contact(name);
        first.EmailAddresses = new() { new NawEmailModel { Email = name + "@a.example.com", IsDefault = true } };
        uint a = New(first);
        NawRecord second = Contact(name);
        second.EmailAddresses = new() { new NawEmailModel { Email = name + "@b.example.com" } };
        uint b = New(second);

        NawRecord merged = MergeFinal(a, b);

        // Both old addresses end up on the merged record.
        Assert.Equal(NawHelper<NawRecord>.NawSourceMerged, merged.Source);
        Assert.Equal(2, merged.EmailAddresses.Count);
        using EntityHelper h = EntityHelper.Create();
        foreach (uint old in new[] { a, b })
        {
            SrvNawEntity entity = h.FetchEntity<SrvNawEntity>(SrvNawFields.Id == old);
            Assert.True(entity.Inactive);
            // Each old record is deactivated and points to the merged one through PkHistory.
            Assert.Equal(merged.Id, entity.PkHistory);
        }
        Assert.Empty(Pairs(a, b));
        // A merged-away id is refused as a current record.
        Assert.Throws<Exception>(() => Helper.FetchCurrentRecords(h, new() { new SimpleNawModel { Id = a } }));
    }

    [Fact]
    public void MergeFinal_CarriesLeadsFollowupsNotEqualMarksLinksAndThreadEvents()
    {
        string name = TestHost.Unique("Carry");
        uint org = Org("Org");
        NawRecord first = Contact(name);
        first.Companies = new() { new NawRelatedCompanyModel { Id = org } };
        uint a = New(first);
        NawRecord second = Contact(name);
        second.Companies = new() { new NawRelatedCompanyModel { Id = org } };
        uint b = New(second);
        uint stranger = Person("Stranger");
        // The events are collected before the merge, while a and b still have their own threads.
        List<uint> events = EventIds(a).Concat(EventIds(b)).ToList();
        using (EntityHelper setup = EntityHelper.Create())
        {
            SrvNawLeadsEntity lead = new() { FkNaw = a };
            lead.SetValue(SrvNawLeadsFields.Name, name);
            lead.Save(setup);
            SrvNawFollowUpEntity followUp = new() { FkSrvNaw = b };
            followUp.SetValue(SrvNawFollowUpFields.Description, name);
            followUp.Save(setup);
            // After the merge this mark must hold for the merged record (checked below).
            TestHost.Naw.AddNotEqual(setup, stranger, a);
        }

        uint merged = MergeFinal(a, b).Id!.Value;

        using EntityHelper h = EntityHelper.Create();
        Assert.Equal(name, Assert.Single(h.FetchCollection<SrvNawLeadsEntity>(SrvNawLeadsFields.FkNaw == merged)).GetValue<string>(SrvNawLeadsFields.Name.Field));
        Assert.Equal(name, Assert.Single(h.FetchCollection<SrvNawFollowUpEntity>(SrvNawFollowUpFields.FkSrvNaw == merged)).GetValue<string>(SrvNawFollowUpFields.Description.Field));
        Assert.True(TestHost.Naw.IsMarkedAsEqual(h, merged, stranger));
        // Both sources link to org, yet the merged record has exactly one open link.
        Assert.Single(h.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == merged & SrvNawCompanyFields.FkSrvNawCompany == org & SrvNawCompanyFields.DateEnd == null));
        // The old records must have had events, else there is nothing to carry.
        Assert.NotEmpty(events);
        // The merged thread holds only events that came from a and b.
        Assert.Subset(EventIds(merged).ToHashSet(), events.ToHashSet());
        int count = EventIds(merged).Count;
        TestHost.Naw.Save(TestHost.Request, TestHost.Naw.GetDetails(merged));
        // Saving the merged record again adds no thread events.
        Assert.Equal(count, EventIds(merged).Count);
    }

    [Fact]
    public void MergeFinal_OrganisationsCarryRoomsAndContactLinks()
    {
        uint o1 = Org("MOrg");
        uint o2 = Org("MOrg");
        NawRecord contact = Contact(TestHost.Unique("Employee"));
        contact.Companies = new() { new NawRelatedCompanyModel { Id = o2 } };
        uint c = New(contact);
        string label = TestHost.Unique("Room");
        using (EntityHelper setup = EntityHelper.Create())
        {
            new SrvNawCompanyRoomEntity { FkSrvNaw = o1, Label = label }.Save(setup);
        }

        uint merged = MergeFinal(o1, o2).Id!.Value;

        using EntityHelper h = EntityHelper.Create();
        Assert.Equal(label, Assert.Single(h.FetchCollection<SrvNawCompanyRoomEntity>(SrvNawCompanyRoomFields.FkSrvNaw == merged)).Label);
        // The contact's open link moves from o2 to the merged organisation.
        Assert.Single(h.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == c & SrvNawCompanyFields.FkSrvNawCompany == merged & SrvNawCompanyFields.DateEnd == null));
    }

    [Fact]
    public void MergeFinal_RefusesMixedTypes()
    {
        uint contact = Person("Mix");
        uint org = Org("Mix");
        using EntityHelper h = EntityHelper.Create();
        List<SimpleNawModel> current = Helper.FetchCurrentRecords(h, new() { new SimpleNawModel { Id = contact }, new SimpleNawModel { Id = org } });

        Assert.Throws<Exception>(() => TestHost.Naw.MergeFinal(h, TestHost.Request, Contact("Mix"), current));
        // The refusal leaves the contact active, so nothing is deactivated before the type check
        // throws.
        Assert.Null(h.FetchEntity<SrvNawEntity>(SrvNawFields.Id == contact).Inactive);
    }

    [Fact]
    public void ResolveHistoricNawId_MergedAwayIdGivesCurrentRecord()
    {
        uint[] twins = Twins();
        uint merged = MergeFinal(twins).Id!.Value;

        using EntityHelper h = EntityHelper.Create();
        Assert.Equal(merged, NawModelExtensions.ResolveHistoricNawIdById(h, twins[0]));
        Assert.Equal(merged, new SimpleNawModel { Id = twins[1] }.ResolveHistoricNawId(h));
    }

    [Fact]
    public void ResolveHistoricNawId_FollowsChainsInAllOverloads()
    {
        uint a = Person("Chain");
        uint b = Person("Chain");
        uint c = Person("Chain");
        SetHistory(a, b);
        SetHistory(b, c);
        using EntityHelper h = EntityHelper.Create();

        Assert.Equal(c, NawModelExtensions.ResolveHistoricNawIdById(h, a));
        Assert.Equal(c, ((NawModel)new NawRecord { Id = a }).ResolveHistoricNawId(h));
        Assert.Equal(c, new List<NawModel> { new NawRecord { Id = b } }.ResolveHistoricNawId(h));
        // A current id resolves to itself.
        Assert.Equal(c, NawModelExtensions.ResolveHistoricNawIdById(h, c));
        // Null input gives null in every overload, including an empty list.
        Assert.Null(NawModelExtensions.ResolveHistoricNawIdById(h, null));
        Assert.Null(((NawModel)null).ResolveHistoricNawId(h));
        Assert.Null(((SimpleNawModel)null).ResolveHistoricNawId(h));
        Assert.Null(new List<NawModel>().ResolveHistoricNawId(h));
        // uint.MaxValue is used as an id with no row, so resolving it throws.
        Assert.Throws<Exception>(() => NawModelExtensions.ResolveHistoricNawIdById(h, uint.MaxValue));
        SetHistory(c, uint.MaxValue);
        // A PkHistory that points to a missing row is ignored, and the chain stops at c.
        Assert.Equal(c, NawModelExtensions.ResolveHistoricNawIdById(h, a));
    }

    [Fact]
    public void ResolveHistoricNawId_ThrowsOnAHistoryLoop()
    {
        uint a = Person("Loop");
        uint b = Person("Loop");
        uint self = Person("Loop");
        SetHistory(a, b);
        SetHistory(b, a);
        SetHistory(self, self);
        using EntityHelper h = EntityHelper.Create();

        // A two-record loop and a self-reference both throw instead of following the chain
        // forever.
        Assert.Throws<Exception>(() => NawModelExtensions.ResolveHistoricNawIdById(h, a));
        Assert.Throws<Exception>(() => NawModelExtensions.ResolveHistoricNawIdById(h, self));
    }

    [Fact]
    public void CorrectCompanyRelations_MovesLinksFromHistoricOrganisationToCurrent()
    {
        uint old = Org("Old");
        uint middle = Org("Mid");
        uint current = Org("Cur");
        uint loop = Org("Loop");
        uint dangling = Org("Dangling");
        NawRecord contact = Contact(TestHost.Unique("Linked"));
        contact.Companies = new() { new NawRelatedCompanyModel { Id = old }, new NawRelatedCompanyModel { Id = loop }, new NawRelatedCompanyModel { Id = dangling } };
        uint c = New(contact);
        NawRecord left = Contact(TestHost.Unique("Left"));
        left.Companies = new() { new NawRelatedCompanyModel { Id = old } };
        // The link from left to old is saved and then removed. The row stays (the Single below
        // finds it) and must not be moved to current.
        left = TestHost.Save(left);
        left.Companies = new();
        TestHost.Save(left);
        SetHistory(old, middle);
        SetHistory(middle, current);
        SetHistory(loop, loop);
        SetHistory(dangling, uint.MaxValue);

        TestHost.Naw.CorrectCompanyRelations();

        using EntityHelper h = EntityHelper.Create();
        List<uint?> targets = h.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == c).Select(l => l.FkSrvNawCompany).ToList();
        // The link to old follows the chain old→middle→current. The links to the looping and
        // dangling organisations are left as they were.
        Assert.Equal(new uint?[] { current, loop, dangling }.OrderBy(i => i), targets.OrderBy(i => i));
        Assert.Equal(old, Assert.Single(h.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == left.Id)).FkSrvNawCompany);
    }
}
