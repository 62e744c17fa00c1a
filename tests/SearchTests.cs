/*
 * Integration tests for searching and listing records on the live test host from TestHost. Records
 * are saved through the library, with each test's data kept apart by a unique tag, name or
 * customer number. Paths without free text read the database directly. Free-text paths read an
 * index that only catches up after ProcessMutations, ForceMutationUpdate or RecreateFull. The
 * private helpers wrap saving, overview queries, index reads and merging so that each test states
 * only its data and its expected ids.
 */
using Microsoft.Extensions.DependencyInjection;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using Xunit;

namespace QuaraNo.NawHelper.Tests;

public class SearchTests
{
    /// <summary>
    /// Resolved on every access, so each test gets whatever instance the shared host's container
    /// hands out.
    /// </summary>
    private static NawRecordHelper Helper => TestHost.Services.GetRequiredService<NawRecordHelper>();
    private static NawMutationHandler<NawRecord> Handler => TestHost.Services.GetRequiredService<NawMutationHandler<NawRecord>>();

    /// <summary>
    /// Replaces any existing tags with the single tag and always overwrites BirthDay, so omitting
    /// birthDay clears a birthday already set on the model. Returns the saved record, which carries
    /// the assigned Id.
    /// </summary>
    private static NawRecord Tagged(NawRecord model, string tag, DateTime? birthDay = null)
    {
        model.Tags = new() { tag };
        model.BirthDay = birthDay;
        return TestHost.Save(model);
    }

    /// <summary>
    /// Builds an autoload request and reduces the result to ids in returned order, so assertions
    /// compare order too. Page numbering starts at 1, and the default page size of 20 is well above
    /// the record count any single test creates.
    /// </summary>
    private static List<uint?> Overview(NawAutoloadModel.NawFilter filter, string sort = null, OrderByDirection direction = OrderByDirection.Asc, int page = 1, int size = 20)
        => TestHost.Naw.GetOverview(TestHost.Request, new NawAutoloadModel { Filter = filter, SortField = sort, SortDirection = direction, Page = page, PageSize = size }).Select(m => m.Id).ToList();

    private static List<uint?> Indexed() => Handler.ReadIndex().Select(m => m.Id).ToList();

    /// <summary>
    /// Only the first two records are merged. Every record passed is listed as old, so MergeFinal
    /// receives the ids and types of all of them. The entity helper is disposed when the method
    /// returns.
    /// </summary>
    private static NawRecord MergeAway(params NawRecord[] records)
    {
        using EntityHelper h = EntityHelper.Create();
        INawModel merged = TestHost.Naw.Merge(records[0], records[1]);
        List<SimpleNawModel> old = records.Select(r => new SimpleNawModel { Id = r.Id, Nawtype = r.Nawtype }).ToList();
        return (NawRecord)TestHost.Naw.MergeFinal(h, TestHost.Request, merged, old);
    }

    [Fact]
    public void GetOverview_WithoutText_ListsTaggedRecordsByName()
    {
        string tag = TestHost.Unique("tag");
        NawRecord b = Tagged(TestHost.Contact(TestHost.Unique("B")), tag);
        NawRecord a = Tagged(TestHost.Contact(TestHost.Unique("A")), tag);

        // b is saved before a, yet a comes first, so the order follows the names ("A…" before
        // "B…") rather than insertion.
        Assert.Equal(new List<uint?> { a.Id, b.Id }, Overview(new() { Tags = new() { tag } }));
    }

    [Fact]
    public void GetOverview_WithoutText_FiltersOnTypeSourceInactiveSelectedAndMerged()
    {
        string tag = TestHost.Unique("tag");
        string source = TestHost.Unique("src");
        NawRecord contact = Tagged(TestHost.Contact(TestHost.Unique("C")), tag);
        NawRecord org = Tagged(TestHost.Organisation(TestHost.Unique("O")), tag);
        NawRecord inactive = TestHost.Contact(TestHost.Unique("I"));
        inactive.Inactive = true;
        inactive = Tagged(inactive, tag);
        NawRecord sourced;
        using (EntityHelper h = EntityHelper.Create())
        {
            // Saved through the overload that takes a source, so this record gets an FkSource that
            // the others lack, and the filter below can use it.
            sourced = (NawRecord)TestHost.Naw.Save(TestHost.Request, h, new NawRecord { Nawtype = SrvNawNawtype.contact, Surname = TestHost.Unique("S"), Initials = "S.", Tags = new() { tag } }, source);
        }
        List<string> tags = new() { tag };

        Assert.Equal(new[] { org.Id }, Overview(new() { Tags = tags, Nawtype = SrvNawNawtype.organisation }));
        Assert.Equal(new[] { sourced.Id }, Overview(new() { Tags = tags, FkSource = sourced.FkSource }));
        Assert.DoesNotContain(inactive.Id, Overview(new() { Tags = tags }));
        Assert.Contains(inactive.Id, Overview(new() { Tags = tags, ShowInactive = true }));
        // Selected works as an exclusion list: the selected contact drops out while the
        // organisation stays.
        List<uint?> notSelected = Overview(new() { Tags = tags, Selected = new() { new SimpleNawModel { Id = contact.Id } } });
        Assert.DoesNotContain(contact.Id, notSelected);
        Assert.Contains(org.Id, notSelected);

        // After the merge, neither original id may appear even with ShowInactive, and only the
        // merged record remains.
        NawRecord merged = MergeAway(contact, sourced);
        List<uint?> all = Overview(new() { Tags = tags, ShowInactive = true });
        Assert.Contains(merged.Id, all);
        Assert.DoesNotContain(contact.Id, all);
        Assert.DoesNotContain(sourced.Id, all);
    }

    [Fact]
    public void GetOverview_WithoutText_SortsAndPagesFromOne()
    {
        string tag = TestHost.Unique("tag");
        NawRecord a = Tagged(TestHost.Contact("A" + tag), tag, new DateTime(1990, 1, 1));
        NawRecord b = Tagged(TestHost.Contact("B" + tag), tag, new DateTime(1970, 1, 1));
        NawRecord o = Tagged(TestHost.Organisation("0" + tag), tag);
        List<string> tags = new() { tag };

        // An unknown sort field still gives the name order: "0…" sorts before "A…" and "B…".
        Assert.Equal(new[] { o.Id, a.Id, b.Id }, Overview(new() { Tags = tags }, "unknown"));
        Assert.Equal(new[] { b.Id, a.Id, o.Id }, Overview(new() { Tags = tags }, "Description", OrderByDirection.Desc));
        Assert.Equal(o.Id, Overview(new() { Tags = tags }, "NawType", OrderByDirection.Desc)[0]);
        // Ascending birthday puts b (1970) before a (1990). The organisation is filtered out
        // because it has no birthday.
        Assert.Equal(new[] { b.Id, a.Id }, Overview(new() { Tags = tags, Nawtype = SrvNawNawtype.contact }, "Birthday"));
        // Three records with page size 2 give o, a on page 1 and only b on page 2.
        Assert.Equal(new[] { o.Id, a.Id }, Overview(new() { Tags = tags }, page: 1, size: 2));
        Assert.Equal(new[] { b.Id }, Overview(new() { Tags = tags }, page: 2, size: 2));
    }

    [Fact]
    public void Search_FreeText_FindsIndexedRecordWithScore()
    {
        string surname = TestHost.Unique("Zoek");
        NawRecord saved = TestHost.Save(TestHost.Contact(surname));
        // Free-text search reads the index, so mutations must be processed before the new record
        // can be found.
        TestHost.ProcessMutations();

        NawRecord hit = Assert.Single(TestHost.Naw.Search<NawRecord>(surname));
        Assert.Equal(saved.Id, hit.Id);
        Assert.True(hit.Score > 0);
    }

    [Fact]
    public void SearchQueryToModel_TellsEmailDatePhoneAndTextApart()
    {
        // The surrounding spaces must be trimmed before the query is recognised as an email
        // address.
        INawModel email = TestHost.Naw.SearchQueryToModel(" jan@example.com ");
        Assert.Equal(new[] { "jan@example.com" }, email.SearchEmailAddresses);
        Assert.Null(email.Name);

        INawModel date = TestHost.Naw.SearchQueryToModel("17-5-1980");
        Assert.Equal(new DateTime(1980, 5, 17), date.BirthDay);
        Assert.Null(date.Name);
        Assert.Null(date.SearchEmailAddresses);

        // The spaced local number is expected back as a single normalised "+31…" number.
        INawModel phone = TestHost.Naw.SearchQueryToModel("06 12345678");
        Assert.Equal(new[] { "+31612345678" }, phone.SearchPhonenumbers);
        Assert.Null(phone.Name);
        Assert.Null(phone.SearchEmailAddresses);

        // Plain text has its double space collapsed and fills Name, Surname and
        // SearchEmailAddresses at once, while a purely numeric query fills CustomerNumber instead.
        INawModel text = TestHost.Naw.SearchQueryToModel("van  Dijk");
        Assert.Equal("van Dijk", text.Name);
        Assert.Equal("van Dijk", text.Surname);
        Assert.Equal(new[] { "van Dijk" }, text.SearchEmailAddresses);
        Assert.Null(text.CustomerNumber);
        Assert.Equal(4711u, TestHost.Naw.SearchQueryToModel("4711").CustomerNumber);
    }

    [Fact]
    public void Search_ByEmailDateAndPhone_FindsOnlyTheMatchingRecord()
    {
        string email = TestHost.Unique("m") + "@example.com";
        // The random offset of up to 20000 days keeps the birthday between 1930 and roughly 1984
        // and makes a clash with other records unlikely.
        DateTime birthDay = new DateTime(1930, 1, 1).AddDays(Random.Shared.Next(20000));
        NawRecord model = TestHost.Contact(TestHost.Unique("E"));
        model.EmailAddresses = new() { new NawEmailModel { Email = email, IsDefault = true } };
        model.Phonenumbers = new() { new NawPhonenumberModel { Phonenumber = "0612" + Random.Shared.Next(100000, 999999) } };
        model.BirthDay = birthDay;
        NawRecord saved = TestHost.Save(model);
        NawRecord other = TestHost.Save(TestHost.Contact(TestHost.Unique("E")));
        TestHost.ProcessMutations();

        string phone = saved.Phonenumbers[0].Phonenumber;
        // The three queries are the email address, the birthday in d-M-yyyy form and the phone
        // number with its first three characters swapped for "0". With a stored form such as
        // "+31612345678", that gives "0612345678".
        foreach (string query in new[] { email, birthDay.ToString("d-M-yyyy"), "0" + phone.Substring(3) })
        {
            List<uint?> ids = TestHost.Naw.Search(query).Select(m => m.Id).ToList();
            Assert.Contains(saved.Id, ids);
            Assert.DoesNotContain(other.Id, ids);
        }
    }

    [Fact]
    public void GetOverview_WithText_NarrowsByTypeAndTagAndPagesIndexResult()
    {
        string word = TestHost.Unique("W");
        string tag = TestHost.Unique("tag");
        NawRecord contact = Tagged(TestHost.Contact(word), tag);
        NawRecord org = TestHost.Save(TestHost.Organisation(word));
        TestHost.ProcessMutations();

        Assert.Equal(new[] { org.Id }, Overview(new() { Naw = word, Nawtype = SrvNawNawtype.organisation }));
        Assert.Equal(new[] { contact.Id }, Overview(new() { Naw = word, Tags = new() { tag } }));
        // QueryIndex with only a tag set finds the tagged contact, but not the organisation with
        // the same word.
        Assert.Equal(new[] { contact.Id }, TestHost.Naw.QueryIndex(new NawRecord { Tags = new() { tag } }).Select(m => m.Id));
        Assert.Equal(new[] { org.Id }, Overview(new() { Naw = word, Selected = new() { new SimpleNawModel { Id = contact.Id } } }));

        List<uint?> page1 = Overview(new() { Naw = word }, page: 1, size: 1);
        List<uint?> page2 = Overview(new() { Naw = word }, page: 2, size: 1);
        // The order within the index result isn't asserted, so both pages are joined and sorted
        // before comparing. With two hits and size 1, page 3 must be empty.
        Assert.Equal(new[] { contact.Id, org.Id }.OrderBy(i => i), page1.Concat(page2).OrderBy(i => i));
        Assert.Empty(Overview(new() { Naw = word }, page: 3, size: 1));
    }

    [Fact]
    public void Index_FollowsSaveDeactivationAndMerge()
    {
        NawRecord a = TestHost.Save(TestHost.Contact(TestHost.Unique("A")));
        NawRecord b = TestHost.Save(TestHost.Contact(TestHost.Unique("B")));
        // Each change below is followed by ProcessMutations, because the index only reflects saves
        // once mutations are handled.
        TestHost.ProcessMutations();
        Assert.Contains(a.Id, Indexed());

        a.Surname = TestHost.Unique("A");
        TestHost.Save(a);
        TestHost.ProcessMutations();
        // The index stores the new surname, not just the id.
        Assert.Equal(a.Surname, Handler.ReadIndex().Single(m => m.Id == a.Id).Surname);

        b.Inactive = true;
        TestHost.Save(b);
        TestHost.ProcessMutations();
        // Deactivating a record removes it from the index.
        Assert.DoesNotContain(b.Id, Indexed());

        NawRecord c = TestHost.Save(TestHost.Contact(TestHost.Unique("C")));
        NawRecord merged = MergeAway(a, c);
        TestHost.ProcessMutations();
        List<uint?> ids = Indexed();
        Assert.Contains(merged.Id, ids);
        Assert.DoesNotContain(a.Id, ids);
        Assert.DoesNotContain(c.Id, ids);
    }

    [Fact]
    public void ForceMutationUpdate_IndexesAtOnceAndDeleteMutationRemoves()
    {
        NawRecord saved = TestHost.Save(TestHost.Contact(TestHost.Unique("F")));
        // ForceMutationUpdate indexes the record at once, without ProcessMutations.
        TestHost.Naw.ForceMutationUpdate(TestHost.Request, saved);
        Assert.Contains(saved.Id, Indexed());
        // A blank record with no Id is passed only to show that the call completes. Nothing is
        // asserted about it.
        TestHost.Naw.ForceMutationUpdate(TestHost.Request, new NawRecord());

        // The source is offset by 1000 so that it cannot equal the handler's own source, and the
        // handler must reject the mutation and leave the index as it is.
        TrackMutationModel delete = new() { FkSource = Handler.FkSource + 1000, FkMutation = saved.Id, TypeOfMutation = TypeOfMutation.Delete };
        Assert.False(Handler.HandleMutation(TestHost.Request, delete));
        Assert.Contains(saved.Id, Indexed());
        delete.FkSource = Handler.FkSource;
        Assert.True(Handler.HandleMutation(TestHost.Request, delete));
        Assert.DoesNotContain(saved.Id, Indexed());
    }

    [Fact]
    public void RecreateFull_RebuildsFromActiveRecordsAndLogsCount()
    {
        NawRecord stale = TestHost.Save(TestHost.Contact(TestHost.Unique("R")));
        TestHost.ProcessMutations();
        using (EntityHelper h = EntityHelper.Create())
        {
            // UpdateDirect writes the column without going through Save, so no mutation is
            // recorded and the index still holds the record as active.
            h.UpdateDirect(new SrvNawEntity { Inactive = true }, SrvNawFields.Id == stale.Id);
        }
        Assert.Contains(stale.Id, Indexed());

        Assert.True(Handler.RecreateFull(TestHost.Request));

        List<uint?> active = TestHost.Naw.GetAllActiveForIndexing().Select(m => m.Id).OrderBy(i => i).ToList();
        Assert.Equal(active, Indexed().OrderBy(i => i));
        Assert.DoesNotContain(stale.Id, active);
        // Compares against the last log entry, so the rebuild must be the latest thing logged. It
        // logs the key followed by the count of active records.
        Assert.Equal($"{NawMutationHandler<NawRecord>.LoggerKey}: Recreated index with {active.Count} records", TestHost.Services.GetRequiredService<ApplicationLogging>().Entries.Last());
    }

    [Fact]
    public void OverviewCustomers_ListsActiveCustomersHighestFirstWithPhoneOrMobile()
    {
        // Customer numbers in this high uint range sort above ordinary records. n + 3 still fits
        // in uint: at most 4,200,000,002.
        uint n = 4_000_000_000u + (uint)Random.Shared.Next(0, 200_000_000);
        NawRecord withPhone = Customer(n + 2, "0201234567", "0612345678");
        NawRecord withMobile = Customer(n + 1, null, "0687654321");
        NawRecord inactive = Customer(n + 3, "0201234567", null, true);

        List<NawCustomerExportModel> all = TestHost.Naw.OverviewCustomers(new NawAutoloadModel { PageSize = 100000 });
        int i = all.FindIndex(c => c.Id == withPhone.Id);
        // The listing runs from highest number down and skips inactive records, so n + 2 is
        // followed directly by n + 1 while n + 3 is absent.
        Assert.Equal(withMobile.Id, all[i + 1].Id);
        Assert.DoesNotContain(all, c => c.Id == inactive.Id);
        // A record with both columns shows Phone, and one without Phone falls back to Phonemob.
        Assert.Equal("0201234567", all[i].Phone);
        Assert.Equal((n + 2).ToString(), all[i].CustomerNumber);
        Assert.Equal("0687654321", all[i + 1].Phone);
        // Pages count from 1, so the item at zero-based index i + 1 is on page i + 2 with size 1.
        // For example, i = 0 puts withMobile alone on page 2.
        Assert.Equal(withMobile.Id, Assert.Single(TestHost.Naw.OverviewCustomers(new NawAutoloadModel { Page = i + 2, PageSize = 1 })).Id);
    }

    [Fact]
    public void OverviewCustomers_TakesACurrentNumberFromThePhoneTableOnceARecord()
    {
        uint n = 4_200_000_000u + (uint)Random.Shared.Next(0, 90_000_000);
        NawRecord model = TestHost.Organisation(TestHost.Unique("K"));
        model.CustomerNumber = n + 1;
        model.Phonenumbers = new() { new() { Phonenumber = "0201234567" }, new() { Phonenumber = "0612345678" }, new() { Phonenumber = "0301234567" } };
        NawRecord withNumbers = TestHost.Save(model);
        // The saved record holds the numbers in "+31…" form, so removal has to match that form.
        // One of the two remaining rows must then be shown.
        withNumbers.Phonenumbers.RemoveAll(p => p.Phonenumber == "+31201234567");
        TestHost.Naw.Save(TestHost.Request, withNumbers);
        NawRecord next = Customer(n, null, "0687654321");

        List<NawCustomerExportModel> all = TestHost.Naw.OverviewCustomers(new NawAutoloadModel { PageSize = 100000 });
        int i = all.FindIndex(c => c.Id == withNumbers.Id);
        Assert.Contains(all[i].Phone, new[] { "+31612345678", "+31301234567" });
        // The customer numbered n follows directly, which shows that the record with two phone
        // rows appears only once.
        Assert.Equal(next.Id, all[i + 1].Id);
        Assert.Equal(next.Id, Assert.Single(TestHost.Naw.OverviewCustomers(new NawAutoloadModel { Page = i + 2, PageSize = 1 })).Id);
    }

    /// <summary>
    /// Saves an organisation and then writes Phone and Phonemob straight to its row with
    /// UpdateDirect, which bypasses the normal save. Passing null leaves that column empty.
    /// </summary>
    private static NawRecord Customer(uint number, string phone, string mobile, bool inactive = false)
    {
        NawRecord model = TestHost.Organisation(TestHost.Unique("K"));
        model.CustomerNumber = number;
        model.Inactive = inactive;
        NawRecord saved = TestHost.Save(model);
        using EntityHelper h = EntityHelper.Create();
        h.UpdateDirect(new SrvNawEntity { Phone = phone, Phonemob = mobile }, SrvNawFields.Id == saved.Id);
        return saved;
    }
}
