/*
 * Reads, searches, saves and merges NAW records, which are contacts or organisations with their
 * phone numbers, email addresses, tags, company links and company rooms. Reads go either through a
 * Lucene index or through ORM queries whose joined rows an EntityProjector folds back into one
 * model per record. A save syncs the record's own fields, saves the record so it has an Id, then
 * syncs each child table, and when anything changed writes events to the record's message thread
 * and queues mutations through NawMutationHandler. A merge deactivates the source records, saves
 * the combined model as a new record, then points history, thread events, leads, follow-ups,
 * not-equal marks, rooms and company links at it. Subclasses change parts of this flow through the
 * virtual members and the empty hook methods.
 */
using Newtonsoft.Json;
using PhoneNumbers;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Entities;
using QuaraNo.Cms.Lucene;
using QuaraNo.Cms.Messaging.Entities;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Common;
using QuaraNo.Common.Extensions;
using QuaraNo.Common.Threading;
using QuaraNo.Cms.Session;
using QuaraNo.Cms.Validation;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Thread;
using QuaraNo.Orm;
using QuaraNo.Orm.Entities;
using System.Collections;
using System.ComponentModel.DataAnnotations;

namespace QuaraNo.NawHelper;

/// <summary>
/// T needs a public parameterless constructor because search, overview and merge code build new T
/// instances directly, and many members cast an INawModel argument to T, which throws
/// InvalidCastException for a model of another type.
/// </summary>
public abstract class NawHelper<T> : QuaraNo.Common.Caching.ICacheControl, INawHelper
    where T : class, INawModel, new()
{
    /// <summary>
    /// Source label used by SaveNaw when no source is given; GetSource turns it into a source row,
    /// creating that row on first use, and it only takes effect for new records.
    /// </summary>
    public const string DefaultNawSource = "Manual";
    /// <summary>
    /// Label that MergeFinal writes as the source of a merged record, overwriting the default
    /// source SaveNaw gave it.
    /// </summary>
    public const string NawSourceMerged = "Merge";

    public readonly INawMutationHandler<T> NawMutationHandler;
    public readonly LuceneHelper LuceneHelper;
    public readonly PhoneNumberUtilWithCountry PhoneNumberUtilWithCountry;
    public readonly NawMessageThreadService NawMessageThreadService;
    /// <summary>
    /// Taken around the look-up-or-create in GetSource, keyed by the label's hash code.
    /// </summary>
    public readonly QuaraNo.Common.Threading.ILock<SrvNawPropertySourceEntity, int> NawPropertySourceLock;

    /// <summary>
    /// Map from source id to label for source rows without DateRemoved. The factory opens its own
    /// EntityHelper for each load, so it does not run inside a caller's transaction.
    /// </summary>
    protected CacheMethodOutput<Dictionary<uint, string>> _cacheSource;

    public NawHelper(INawMutationHandler<T> nawMutationHandler, LuceneHelper luceneHelper, PhoneNumberUtilWithCountry phoneNumberUtilWithCountry, NawMessageThreadService nawMessageThreadService, QuaraNo.Common.Threading.ILock<SrvNawPropertySourceEntity, int> nawPropertySourceLock)
    {
        NawMutationHandler = nawMutationHandler;
        LuceneHelper = luceneHelper;
        PhoneNumberUtilWithCountry = phoneNumberUtilWithCountry;
        NawMessageThreadService = nawMessageThreadService;
        NawPropertySourceLock = nawPropertySourceLock;
        _cacheSource = new CacheMethodOutput<Dictionary<uint, string>>(() =>
        {
            using EntityHelper entityHelper = EntityHelper.Create();
            return entityHelper.FetchCollection<SrvNawPropertySourceEntity>(SrvNawPropertySourceFields.DateRemoved == null).ToDictionary(s => s.Id, s => s.Label);
        });
    }
    /// <summary>
    /// Asks the source-label cache to refresh, so sources added since the last load can appear in
    /// CacheSource.
    /// </summary>
    public virtual void ForceUpdate()
    {
        _cacheSource.ForceUpdate();
    }

    /// <summary>
    /// Read by SyncCompanies to decide whether a company without an id creates a new organisation.
    /// The setter is private, so an override is the way to turn it on.
    /// </summary>
    public virtual bool AllowManualAddedCompanies { get; private set; }

    /// <summary>
    /// Supplies the records to index: only current records, whose PkHistory is null because they
    /// were not merged into another, and only active ones, with a null Inactive counted as active.
    /// </summary>
    public virtual List<INawModel> GetAllActiveForIndexing()
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        return GetDetailsByQuery(entityHelper, GetNawDetailQuery()
            .AddCondition(SrvNawFields.PkHistory == null)
            .AddCondition(
                SrvNawFields.Inactive == null |
                SrvNawFields.Inactive == false
            )
        );
    }
    public virtual List<INawModel> QueryIndex(INawModel queryModel)
    {
        return Indexer.QueryIndex((T)queryModel).Select(m => (INawModel)m).ToList();
    }
    /// <summary>
    /// Resolved from LuceneHelper on each access rather than kept in a field.
    /// </summary>
    public virtual LuceneModelIndexer<T> Indexer => LuceneHelper.Get<T>();

    /// <summary>
    /// Free text becomes a query model through SearchQueryToModel, and that model is run against
    /// the index.
    /// </summary>
    public virtual List<INawModel> Search(string query)
    {
        return Indexer.QueryIndex((T)SearchQueryToModel(query)).Select(m => (INawModel)m).ToList();
    }
    /// <summary>
    /// Cast&lt;M&gt; throws when any hit is not an M.
    /// </summary>
    public virtual List<M> Search<M>(string query) where M : INawModel
    {
        return Search(query).Cast<M>().ToList();
    }

    /// <summary>
    /// The first reading that fits wins, in this order: email address, date, phone number, then
    /// plain text. Only the plain-text model fills many fields at once, so text that reads as an
    /// email, a date or a phone number searches on that single field. The order matters: text that
    /// converts to a date never reaches the phone check.
    /// </summary>
    public virtual INawModel SearchQueryToModel(string query)
    {
        // Slim runs first, so surrounding spaces do not stop the email, date or phone checks from
        // matching.
        query = query.Slim();
        // EmailAddress takes the query by ref, so the address put in the model is whatever that
        // check leaves in query.
        if (FormattedAs.EmailAddress(ref query))
        {
            return new T
            {
                SearchEmailAddresses = new List<string> { query }
            };
        }
        else if (query.To<DateTime?>() is { } dateTime)
        {
            return new T
            {
                BirthDay = dateTime
            };
        }
        else if (ValidateAndNormalizePhonenumber(query) is { Length: > 0 } phoneNumber)
        {
            return new T
            {
                SearchPhonenumbers = new List<string> { phoneNumber }
            };
        }
        // The same text is set on every name, place and number field and as an email address.
        // CustomerNumber and CreditorNumber are set only when the text converts to an unsigned
        // number, so "Utrecht" leaves both null while "1042" sets both to 1042.
        return new T
        {
            Name = query,
            Surname = query,
            FirstNames = query,
            Prefix = query,
            Initials = query,
            CustomerNumber = query.To<uint?>(),
            City = query,
            Zipcode = query,
            SearchEmailAddresses = new List<string> { query },
            BirthPlace = query,
            ChamberOfCommerce = query,
            CreditorNumber = query.To<uint?>(),
            TaxNumber = query
        };
    }

    /// <summary>
    /// A text filter with inactive records hidden goes to the Lucene index and anything else goes
    /// to the database. The Lucene path applies no inactive filter of its own, so a request that
    /// shows inactive records always uses the database.
    /// </summary>
    public virtual List<INawModel> GetOverview(CmsRequestContext request, NawAutoloadModel pager)
    {
        // A missing pager or filter means inactive records are hidden.
        bool showInactive = pager?.Filter?.ShowInactive ?? false;

        List<uint> selected = null;
        // Picked entries are left out of the result on both paths. Each picked entry must have an
        // Id, since Value throws on null.
        if (pager != null && pager.Filter?.Selected is { } selectedCollection && !selectedCollection.IsEmpty())
        {
            selected = selectedCollection.Select(m => m.Id.Value).ToList();
        }

        if (!showInactive && !string.IsNullOrEmpty(pager?.Filter?.Naw))
        {
            return GetOverviewQueryLucene(pager, selected);
        }

        return GetOverviewQueryDatabase(pager, selected, showInactive);
    }
    /// <summary>
    /// Needs a non-null pager, because its Filter, sort field, sort direction and paging are all
    /// read directly.
    /// </summary>
    protected virtual List<INawModel> GetOverviewQueryDatabase(NawAutoloadModel pager, List<uint> selected, bool showInactive)
    {
        using EntityHelper entityHelper = EntityHelper.Create();

        EntityProjector<T> projector = OverviewMapping();
        Query query = GetBaseQueryOverview();

        if (!selected.IsEmpty())
        {
            // Drops the ids the caller already picked from the page.
            query.AddCondition(SrvNawFields.Id != selected);
        }

        if (pager.Filter is { } filter)
        {
            GetOverviewAppendQueryNaw(query, filter);
        }

        // Both a null and a false Inactive count as active and are kept.
        if (!showInactive)
        {
            query.AddCondition(
                SrvNawFields.Inactive == null |
                SrvNawFields.Inactive == false
            );
        }

        // A missing or unknown sort field gives default(NawOverviewSorting), which is Description,
        // and the default label lands on the same case. Description sorts on the Name column.
        switch (pager.SortFieldAs<NawOverviewSorting?>() ?? default(NawOverviewSorting))
        {
            default:
            case NawOverviewSorting.Description:
                query.AddOrder(SrvNawFields.Name, pager.SortDirection);
                break;
            case NawOverviewSorting.NawType:
                query.AddOrder(SrvNawFields.Nawtype, pager.SortDirection);
                break;
            case NawOverviewSorting.Birthday:
                query.AddOrder(SrvNawFields.BirthDate, pager.SortDirection);
                break;
        }

        // Paging is done in the query after filtering and sorting, and the projector folds the
        // rows into one model per record.
        query.AddGroupingAndFields(projector).UsePager(pager);
        return projector.Merge(entityHelper, query).Cast<INawModel>().ToList();
    }
    /// <summary>
    /// The filter text becomes a query model the same way free-text search does. The as cast gives
    /// null when an override of SearchQueryToModel returns something other than a T.
    /// </summary>
    protected virtual List<INawModel> GetOverviewQueryLucene(NawAutoloadModel pager, List<uint> selected)
    {
        T queryModel = SearchQueryToModel(pager.Filter.Naw) as T;
        return GetOverviewQueryLucene(pager, selected, queryModel);
    }
    /// <summary>
    /// Filter values are written onto the query model so the index query matches on them as well as
    /// on whatever the text produced.
    /// </summary>
    protected virtual List<INawModel> GetOverviewQueryLucene(NawAutoloadModel pager, List<uint> selected, T searchQueryModel)
    {
        if (pager?.Filter is { } filter)
        {
            if (filter.Nawtype is { } nawtype)
            {
                searchQueryModel.Nawtype = nawtype;
            }
            if (!filter.Tags.IsEmpty())
            {
                searchQueryModel.Tags = filter.Tags;
            }
            if (filter.FkSource is { } fkSource)
            {
                searchQueryModel.FkSource = fkSource;
            }
        }

        Dictionary<string, object> modelValues = new();
        foreach (LuceneModelIndexerField field in Indexer.ModelProperties)
        {
            object value = field.Property.GetValue(searchQueryModel, null);
            if (value == null || value == DBNull.Value) continue;
            modelValues.Add(field.IndexName, value);
        }

        // The full index result is filtered in memory to drop picked ids; with no selection every
        // hit is kept.
        IEnumerable<T> nawList = Indexer.QueryIndex(searchQueryModel).Where(q => selected.IsEmpty() || !selected.Contains(q.Id.Value));

        // Paging runs in memory over the whole index result. For example Page 3 with PageSize 25
        // skips 50 hits and takes the next 25; a null Page or PageSize makes Value or the cast
        // throw.
        return nawList
            .Skip((int)(pager.PageSize * (pager.Page - 1)).Value)
            .Take((int)pager.PageSize)
            .Select(m => (INawModel)m).ToList();
    }

    /// <summary>
    /// Starting query for the database overview: one row per record, and only current records,
    /// since MergeNawDetails sets PkHistory on records that were merged away.
    /// </summary>
    protected virtual Query GetBaseQueryOverview()
    {
        return new Query()
            .SetTable(SrvNawFields.Table)
            .AddGroup(SrvNawFields.Id)
            .AddCondition(SrvNawFields.PkHistory == null)
            ;
    }

    /// <summary>
    /// Only the columns the overview list shows are projected, each onto its model property.
    /// </summary>
    protected virtual EntityProjector<T> OverviewMapping()
    {
        return new EntityProjector<T>()
            .Add(m => m.Id, SrvNawFields.Id)
            .Add(m => m.Name, SrvNawFields.Name)
            .Add(m => m.City, SrvNawFields.City)
            .Add(m => m.BirthDay, SrvNawFields.BirthDate)
            .Add(m => m.BirthPlace, SrvNawFields.BirthPlace)
            .Add(m => m.Nawtype, SrvNawFields.Nawtype)

            .Add(m => m.Inactive, SrvNawFields.Inactive)
            .Add(m => m.Blacklisted, SrvNawFields.Blacklisted)
            ;
    }

    /// <summary>
    /// Each space-separated word of the text becomes a LIKE on Name, and the words are joined with
    /// OR, so a record matches on any single word. For example "Jan Dijk" gives Name LIKE %Jan% OR
    /// Name LIKE %Dijk%; repeated spaces give empty pieces, which are dropped.
    /// </summary>
    protected virtual void GetOverviewAppendQueryNaw(Query query, NawAutoloadModel.NawFilter filter)
    {
        if (!string.IsNullOrEmpty(filter.Naw))
        {
            ConditionCollection searchConditionCollection = new();
            foreach (string keyword in filter.Naw.Split(' ').Where(s => s.Length > 0))
            {
                searchConditionCollection.AddWithOr(new Condition(SrvNawFields.Name.Field, ConditionType.Like, "%" + keyword + "%"));
            }
            // Text made only of spaces leaves the collection empty and adds no condition at all.
            if (searchConditionCollection.Count > 0)
            {
                query.AddCondition(searchConditionCollection);
            }
        }

        // Source and type filters are exact matches on the foreign key and the type column.
        if (filter.FkSource.HasValue)
        {
            query.AddCondition(
                SrvNawFields.FkSource == filter.FkSource
            );
        }

        if (filter.Nawtype.HasValue)
        {
            query.AddCondition(
                SrvNawFields.Nawtype == filter.Nawtype
            );
        }
        // Tags use plain joins, so records with none of the tags drop out; the condition takes the
        // whole list of filter tags.
        if (!filter.Tags.IsEmpty())
        {
            query.AddJoin(SrvNawFields.Relations.Tags)
                .AddJoin(SrvNawTagsFields.Relations.Tags)
                .AddCondition(TagFields.Tag == filter.Tags);
        }
        if (filter.Nawtype != null)
        {
            query.AddCondition(SrvNawFields.Nawtype == filter.Nawtype);
        }
    }

    /// <summary>
    /// Left outer joins keep a record that has no source, email, phone, tag or birth country. Phone
    /// rows with DateRemoved set are cut in the join condition, so removed numbers never reach the
    /// model. The joins give one row per combination of child rows; GetDetailsByQuery folds these
    /// into one model and also replaces the groups set here.
    /// </summary>
    public virtual Query GetNawDetailQuery()
    {
        return new Query()
            .SetTable(SrvNawFields.Table)

            .AddJoin(SrvNawFields.Relations.Source, JoinType.Left_outer_join)

            .AddJoin(SrvNawFields.Relations.NawEmail, JoinType.Left_outer_join)
            .AddJoin(SrvNawFields.Relations.Phonenumbers, JoinType.Left_outer_join, SrvNawPhoneFields.DateRemoved == null)
            .AddJoin(SrvNawFields.Relations.Tags, JoinType.Left_outer_join)
            .AddJoin(SrvNawTagsFields.Relations.Tags, JoinType.Left_outer_join)
            .AddJoin(SrvNawFields.Relations.BirthCountry, JoinType.Left_outer_join)

            .AddGroup(SrvNawFields.Id)
            .AddGroup(SrvNawEmailFields.Id)
            .AddGroup(SrvNawPhoneFields.Id)
            .AddGroup(TagFields.Tag)
            .AddGroup(Iso3166Fields.Id)
            .AddGroup(SrvNawTagsFields.Id)
            ;
    }

    /// <summary>
    /// Can return several models, because more than one record may hold the same address, and no
    /// current or active filter is applied.
    /// </summary>
    public virtual List<INawModel> GetNawDetailsByEmail(EntityHelper entityHelper, string email)
    {
        Query query = GetNawDetailQuery().AddCondition(SrvNawEmailFields.Email == email);
        return GetDetailsByQuery(entityHelper, query);
    }

    /// <summary>
    /// Takes the first matching record only; its companies are attached through AddCompanies on the
    /// result.
    /// </summary>
    public virtual INawModel GetDetailsByCustomerNumber(EntityHelper entityHelper, uint customerNumber)
    {
        Query query = GetNawDetailQuery().AddCondition(SrvNawFields.CustomerNumber == customerNumber);
        return GetDetailsByQuery(entityHelper, query)
            .FirstOrDefault()
            .AddCompanies(entityHelper);
    }

    /// <summary>
    /// A null id returns null before any helper is opened.
    /// </summary>
    public virtual INawModel GetDetails(uint? fkNaw)
    {
        if (fkNaw is not { }) return null;
        using EntityHelper entityHelper = EntityHelper.Create();
        return GetDetails(entityHelper, fkNaw);
    }
    /// <summary>
    /// Companies are attached after the main query through AddCompanies, using the same helper.
    /// </summary>
    public virtual INawModel GetDetails(EntityHelper entityHelper, uint? fkNaw)
    {
        if (fkNaw is not { }) return null;
        Query query = GetNawDetailQuery().AddCondition(SrvNawFields.Id == fkNaw);
        return GetDetailsByQuery(entityHelper, query)
            .FirstOrDefault()
            .AddCompanies(entityHelper);
    }
    /// <summary>
    /// Gives the same result as GetDetails unless a subclass overrides it.
    /// </summary>
    public virtual INawModel GetDetailsSearch(EntityHelper entityHelper, uint? fkNaw)
    {
        return GetDetails(entityHelper, fkNaw);
    }

    protected virtual void FixCompatibilityEmail(T naw)
    {
    }
    /// <summary>
    /// Moves non-empty Phone and Mobile values into the Phonenumbers list and clears them, so the
    /// list is the only place numbers are held. For example Phone "0301234567" with Mobile empty
    /// adds one entry and sets Phone to null, while Mobile keeps its empty value.
    /// </summary>
    protected virtual void FixCompatibilityPhonenumbers(T naw)
    {
        if (!string.IsNullOrEmpty(naw.Phone))
        {
            naw.Phonenumbers ??= new List<NawPhonenumberModel>();
            naw.Phonenumbers.Add(new()
            {
                Phonenumber = naw.Phone
            });
            naw.Phone = null;
        }
        if (!string.IsNullOrEmpty(naw.Mobile))
        {
            naw.Phonenumbers ??= new List<NawPhonenumberModel>();
            naw.Phonenumbers.Add(new()
            {
                Phonenumber = naw.Mobile
            });
            naw.Mobile = null;
        }
    }
    /// <summary>
    /// Phone numbers are handled before email. valueList is not read here; it is only passed along
    /// so overrides have the row values.
    /// </summary>
    protected virtual T FixCompatibility(T naw, Dictionary<iMetaDataField, object> valueList)
    {
        FixCompatibilityPhonenumbers(naw);
        FixCompatibilityEmail(naw);
        return naw;
    }

    /// <summary>
    /// Each address carries its role through a left join, so addresses without a role are kept.
    /// </summary>
    public virtual List<NawEmailModel> GetNawEmailDetails(EntityHelper entityHelper, uint fkNaw)
    {
        EntityProjector<NawEmailModel> projector = EntityProjector<NawEmailModel>.CreateFromModel();
        Query query = new Query()
            .SetTable(SrvNawEmailFields.Table)
            .AddJoin(SrvNawEmailFields.Relations.Role, JoinType.Left_outer_join)
            .AddCondition(SrvNawEmailFields.FkSrvNaw == fkNaw)
            .AddGroupingAndFields(projector);

        return projector.Merge(entityHelper, query);
    }

    /// <summary>
    /// Adds one address for each joined row that has an email id other than 0; rows from the outer
    /// join without an address add nothing.
    /// </summary>
    protected virtual void AppendEmailDetails(T model, Dictionary<iMetaDataField, object> values, EntityProjectorMapping<NawEmailModel> mapping)
    {
        if (values.ByField<uint?>(SrvNawEmailFields.Id) is { } fkEmail and not 0)
        {
            model.EmailAddresses ??= new();
            model.EmailAddresses.Add(mapping.FromDictionary<NawEmailModel>(values));
        }
    }
    /// <summary>
    /// Joined rows repeat each phone once per tag and email row, so a phone is added only when its
    /// id is not yet in the list. For example two phones and two tags give four rows but still two
    /// phones.
    /// </summary>
    protected virtual void AppendPhonenumberDetails(T model, Dictionary<iMetaDataField, object> values, EntityProjectorMapping<NawPhonenumberModel> mapping)
    {
        if (values.ByField<uint?>(SrvNawPhoneFields.Id) is { } fkPhonenr and not 0)
        {
            if (model.Phonenumbers.IsEmpty() || model.Phonenumbers.FirstOrDefault(p => p.Id == fkPhonenr) == null)
            {
                (model.Phonenumbers ?? (model.Phonenumbers = new List<NawPhonenumberModel>()))
                    .Add(mapping.FromDictionary<NawPhonenumberModel>(values));
            }
        }
    }
    /// <summary>
    /// Tags repeat across joined rows in the same way; a tag is added once, compared without regard
    /// to case, so "VIP" and "vip" count as one.
    /// </summary>
    protected virtual void AppendTag(T model, Dictionary<iMetaDataField, object> values)
    {
        if (values.ByField<string>(TagFields.Tag) is { Length: > 0 } tag)
        {
            if (model.Tags.IsEmpty() || model.Tags.FirstOrDefault(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)) == null)
            {
                (model.Tags ?? (model.Tags = new List<string>()))
                    .Add(tag);
            }
        }
    }

    /// <summary>
    /// The groups and fields already on the query are cleared and replaced with the projector's
    /// own, while its table, joins, conditions and order stay as the caller built them.
    /// </summary>
    protected virtual List<INawModel> GetDetailsByQuery(EntityHelper entityHelper, Query query)
    {
        EntityProjector<T> projector = EntityProjector<T>.CreateFromModel();

        query.GroupBy.Clear();
        query.Fields.Clear();
        query.AddGroupingAndFields(projector);

        return projector.Merge(entityHelper, query).Cast<INawModel>().ToList();
    }

    /// <summary>
    /// Empty hook for subclasses that read extra values from a detail row.
    /// </summary>
    protected virtual void GetDetailsByQueryExtended(T model, Dictionary<iMetaDataField, object> values)
    {
    }

    public virtual string NormalizePhonenumber(string phoneNumber)
    {
        return PhoneNumberUtilWithCountry.Normalize(phoneNumber);
    }
    /// <summary>
    /// SearchQueryToModel uses this result only when it is a non-empty string.
    /// </summary>
    public virtual string ValidateAndNormalizePhonenumber(string phoneNumber)
    {
        return PhoneNumberUtilWithCountry.NormalizeOrNull(phoneNumber);
    }

    /// <summary>
    /// The whole save runs in a transaction on its own helper. The details are read after Commit,
    /// through GetDetails(nawId), which opens a separate helper.
    /// </summary>
    public virtual INawModel Save(CmsRequestContext requestContext, INawModel model)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        entityHelper.Transaction();
        uint nawId = SaveNaw(requestContext, entityHelper, (T)model);
        entityHelper.Commit();
        return GetDetails(nawId);
    }
    /// <summary>
    /// Uses the caller's helper and leaves transaction handling to the caller, and reads the
    /// details back through that same helper.
    /// </summary>
    public virtual INawModel Save(CmsRequestContext requestContext, EntityHelper entityHelper, INawModel model)
    {
        uint nawId = SaveNaw(requestContext, entityHelper, (T)model);
        return GetDetails(entityHelper, nawId);
    }
    /// <summary>
    /// As above with an explicit source label, which SaveNawInContext applies only when the record
    /// is new.
    /// </summary>
    public virtual INawModel Save(CmsRequestContext requestContext, EntityHelper entityHelper, INawModel model, string source)
    {
        uint nawId = SaveNaw(requestContext, entityHelper, (T)model, source);
        return GetDetails(entityHelper, nawId);
    }

    /// <summary>
    /// Does nothing for a null model or one without an Id. Otherwise it queues the mutation and
    /// then signals the wait handle from the request's services, so whatever waits on that handle
    /// can process it.
    /// </summary>
    public virtual void ForceMutationUpdate(CmsRequestContext requestContext, INawModel updateModel)
    {
        if (!updateModel?.Id.HasValue ?? true)
        {
            return;
        }
        this.NawMutationHandler.HandleNawMutation(requestContext, updateModel.Id.Value);
        requestContext.GetService<IMutationHandlerWaitHandler>().Set();
    }

    /// <summary>
    /// An empty label returns null, so a caller that reads Id on the result, as SaveNawInContext
    /// does for a new record and MergeFinal always does, needs a non-empty label.
    /// </summary>
    public virtual SrvNawPropertySourceEntity GetSource(EntityHelper entityHelper, string label)
    {
        if (string.IsNullOrEmpty(label))
        {
            return null;
        }
        SrvNawPropertySourceEntity source = null;
        bool executed = false;
        // The lock key is label.GetHashCode(), so different labels can share a key; the look-up
        // inside still matches on the full label.
        NawPropertySourceLock.DefaultWaitForLock(label.GetHashCode(), cancellation =>
        {
            executed = true;
            // The lookup is by the label normalised to the column's limits among rows that are not
            // removed. When there is no such row, a new source is built with that label and is
            // saved straight away, so the returned entity always has an Id.
            source = entityHelper.FetchEntity<SrvNawPropertySourceEntity>(
                    SrvNawPropertySourceFields.Label == label.NormalizeResponse(SrvNawPropertySourceFields.Label) &
                    SrvNawPropertySourceFields.DateRemoved == null) ??
            new SrvNawPropertySourceEntity()
            {
                Label = label.NormalizeResponse(SrvNawPropertySourceFields.Label),
                DateModified = DateTime.Now
            };
            if (source.IsDirty)
            {
                source.Save(entityHelper);
            }
        });
        // The callback never ran, meaning the lock was not obtained within the default wait;
        // throwing here keeps a null from being returned as though the label were empty.
        if (!executed)
        {
            throw new Exception($"Can't get lock for {nameof(SrvNawPropertySourceEntity)}");
        }
        return source;
    }

    /// <summary>
    /// Source id to label map, read through _cacheSource.
    /// </summary>
    public Dictionary<uint, string> CacheSource
    {
        get
        {
            return _cacheSource.GetObject();
        }
    }

    /// <summary>
    /// Saves with DefaultNawSource as the source label.
    /// </summary>
    public virtual uint SaveNaw(CmsRequestContext requestContext, EntityHelper entityHelper, T model)
    {
        return SaveNaw(requestContext, entityHelper, model, DefaultNawSource);
    }
    public virtual uint SaveNaw(CmsRequestContext requestContext, EntityHelper entityHelper, T model, string source)
    {
        return SaveNawInContext(requestContext, entityHelper, model, source).id;
    }
    /// <summary>
    /// Returns the id, whether the row was inserted by this call, and the entity itself. Thread
    /// events and mutations are produced only when SaveNawDetails reports that something was saved.
    /// </summary>
    public virtual (uint id, bool isNew, SrvNawEntity naw) SaveNawInContext(CmsRequestContext requestContext, EntityHelper entityHelper, T model, string source)
    {
        // Events are written under the request's account or, when there is none, under the session
        // provider's system account.
        iAccountModel account = requestContext.Account ?? requestContext.GetService<ISessionHelper>().SessionProvider.SystemAccount;
        using NawMessageThreadContext context = NawMessageThreadService.GetThreadByOriginWithExistingHelper(entityHelper, account, model.Id);
        List<ThreadEventEntity> eventItems = new();
        HashSet<uint> mutatedNaw = new();

        // The new-entity branch runs only when the fetch yields null, so GetSource is called and
        // the source label used only for a new record; an existing record keeps its source.
        SrvNawEntity naw = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == model.Id) ?? new SrvNawEntity
        {
            Nawtype = model.Nawtype,
            FkSource = GetSource(entityHelper, source).Id,
            Datecreated = DateTime.Now,
        };

        // Read before SaveNawDetails saves the entity, so it still tells whether this call inserts
        // the row.
        bool isNew = naw.IsNew;
        // A model without a type is stored as a contact.
        if (naw.Nawtype is not { })
        {
            naw.Nawtype = SrvNawNawtype.contact;
        }

        if (SaveNawDetails(context, eventItems, model, source, naw, mutatedNaw))
        {
            if (isNew)
            {
                // A new record only gets its id during SaveNawDetails, so this is the first point
                // where the thread can be linked to it.
                context.msgThread.FkOriginId = naw.Id;
            }

            eventItems.Add(new MsgThreadSrvNawEntity()
            {
                JsonDetails = JsonConvert.SerializeObject(GetDetails(entityHelper, naw.Id)),
                State = naw.Inactive ?? false ? MsgThreadSrvNawState.Delete : (isNew ? MsgThreadSrvNawState.Insert : MsgThreadSrvNawState.Update)
            });

            context.AddEvent(eventItems);

            // The saved record gets Insert or Update; every organisation collected in mutatedNaw
            // while syncing companies gets Update.
            SetMutation(requestContext, entityHelper, naw.Id, isNew ? TypeOfMutation.Insert : TypeOfMutation.Update);
            if (!mutatedNaw.IsEmpty())
            {
                foreach (uint fkNaw in mutatedNaw)
                {
                    SetMutation(requestContext, entityHelper, fkNaw, TypeOfMutation.Update);
                }
            }
        }

        return (naw.Id, isNew, naw);
    }
    public virtual void SetMutation(CmsRequestContext requestContext, EntityHelper entityHelper, uint fkSrvNaw, TypeOfMutation mutation)
    {
        NawMutationHandler.AddMutation(requestContext, entityHelper, fkSrvNaw, mutation);
    }

    /// <summary>
    /// The record is saved right after its fields are synced, so a new record has an Id before
    /// child rows are written with it as their foreign key. Each Sync step reports whether it
    /// changed anything. Some syncs clear columns on the record such as Phone and Email, which can
    /// leave it dirty again, so it is saved a second time with a new DateModified when that happens
    /// or when any child changed. Returns true when anything was saved.
    /// </summary>
    protected virtual bool SaveNawDetails(NawMessageThreadContext context, List<ThreadEventEntity> eventItems, T model, string source, SrvNawEntity naw, HashSet<uint> mutatedNaw)
    {
        EntityHelper entityHelper = context.entityHelper;
        iAccountModel account = context.Account;

        int changesCounter = 0;
        int saveCounter = 0;

        SyncNawDetails(entityHelper, account, naw, model);
        saveCounter += SaveNawEntity(entityHelper, naw) ? 1 : 0;
        if (SyncPhonenumbers(entityHelper, naw, model))
        {
            changesCounter++;
        }
        if (SyncEmail(entityHelper, naw, model))
        {
            changesCounter++;
        }
        if (SyncTags(entityHelper, naw, model))
        {
            changesCounter++;
        }
        if (SyncCompanies(context, eventItems, naw, model, mutatedNaw))
        {
            changesCounter++;
        }
        if (SyncAdditional(context, eventItems, naw, model, mutatedNaw))
        {
            changesCounter++;
        }

        if (naw.IsDirty || changesCounter > 0)
        {
            naw.DateModified = DateTime.Now;
            naw.Save(entityHelper);
            saveCounter++;
        }
        return changesCounter + saveCounter > 0;
    }

    /// <summary>
    /// Hook for subclasses to sync extra data; a true result counts as a change like the other Sync
    /// steps.
    /// </summary>
    protected virtual bool SyncAdditional(NawMessageThreadContext context, List<ThreadEventEntity> eventItems, SrvNawEntity naw, T model, HashSet<uint> mutatedNaw) => false;

    /// <summary>
    /// Saves only when a field actually changed, stamping DateModified at that point.
    /// </summary>
    protected virtual bool SaveNawEntity(EntityHelper entityHelper, SrvNawEntity naw)
    {
        if (naw.IsDirty)
        {
            naw.DateModified = DateTime.Now;
            naw.Save(entityHelper);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fields that do not belong to the record's type are cleared: an organisation loses personal
    /// names, birth data and gender, and a contact loses its tax and chamber of commerce numbers.
    /// For an organisation the model's Name becomes the description.
    /// </summary>
    protected virtual void SyncNawDetails(EntityHelper entityHelper, iAccountModel account, SrvNawEntity naw, T model)
    {
        if (naw.Nawtype == SrvNawNawtype.organisation)
        {
            naw.Description = model.Name;
            naw.Surname = null;
            naw.Prefix = null;
            naw.FirstNames = null;
            naw.Initials = null;
            naw.TaxNumber = model.TaxNumber;
            naw.ChamberOfCommerce = model.ChamberOfCommerce;

            naw.BirthDate = null;
            naw.BirthPlace = null;
            naw.FkIso3166BirthPlace = null;
            naw.Gender = null;
        }
        else
        {
            // The contact description is built from first names or initials, then the initials in
            // brackets when both exist, then the prefix and the surname. Empty parts are
            // dropped by Combine. For example, "Jan", "J.", "van", "Dijk" gives "Jan (J.) van
            // Dijk", and no first names with "J.", "Dijk" gives "J. Dijk".
            naw.Description = new List<string>() { model.FirstNames ?? model.Initials, !string.IsNullOrEmpty(model.FirstNames) && !string.IsNullOrEmpty(model.Initials) ? "(" + model.Initials + ")" : null, model.Prefix, model.Surname }.Combine(" ").Slim();
            naw.Surname = model.Surname;
            naw.Prefix = model.Prefix;
            naw.FirstNames = model.FirstNames;
            naw.Initials = model.Initials;
            naw.TaxNumber = null;
            naw.ChamberOfCommerce = null;

            naw.BirthDate = model.BirthDay;
            naw.BirthPlace = model.BirthPlace;
            naw.FkIso3166BirthPlace = model.FkBirthCountry;
            naw.Gender = model.Gender;
        }
        // These values are copied for both types even when null, so a missing model value clears
        // the stored one.
        naw.Blacklisted = model.Blacklisted;
        naw.SetValue(SrvNawFields.Address1, model.Address1);
        naw.SetValue(SrvNawFields.Address2, model.Address2);
        naw.SetValue(SrvNawFields.Zipcode, model.Zipcode);
        naw.SetValue(SrvNawFields.City, model.City);
        naw.SetValue(SrvNawFields.Website, model.Website);
        naw.SetValue(SrvNawFields.Iban, model.Iban);
        naw.SetValue(SrvNawFields.BIC, model.BIC);
        naw.SetValue(SrvNawFields.Comment, model.Comment);
        naw.SetValue(SrvNawFields.EmailInvoice, model.InvoiceEmail);
        naw.State = model.State;
        naw.FkIso3166 = model.FkIso3166;

        // Copied as given, so a model with a null Inactive saves the record as active.
        naw.Inactive = model.Inactive;

        // Each number is checked against the other active records before it is assigned. A clash
        // throws with the entity already partly changed in memory but not saved by this method.
        if (CreditorNumberExists(entityHelper, naw.Id, model.CreditorNumber))
        {
            throw new Exception("CreditorNumber exists");
        }
        naw.CreditorNumber = model.CreditorNumber;

        if (CustomerNumberExists(entityHelper, naw.Id, model.CustomerNumber))
        {
            throw new Exception("Customernumber exists");
        }
        naw.CustomerNumber = model.CustomerNumber;

        // Runs last, after the number checks, so an override can still change the entity before
        // SaveNawDetails saves it.
        SyncNawDetailsAdditional(entityHelper, account, naw, model);
    }

    /// <summary>
    /// A null number never clashes. Otherwise it counts active records, Inactive null or 0, other
    /// than fkNaw that hold the same number. For example when record 7 holds creditor 1001 and
    /// inactive record 9 also holds it, checking 1001 for record 12 finds record 7 and clashes,
    /// while checking it for record 7 itself finds nothing.
    /// </summary>
    public virtual bool CreditorNumberExists(EntityHelper entityHelper, uint? fkNaw, uint? creditorNumber)
    {
        if (!creditorNumber.HasValue) return false;
        return
        entityHelper.Count<SrvNawEntity>(
            (SrvNawFields.Inactive == null | SrvNawFields.Inactive == 0) &
            SrvNawFields.CreditorNumber == creditorNumber &
            SrvNawFields.Id != fkNaw
        ) > 0;
    }
    /// <summary>
    /// Same rule as CreditorNumberExists, applied to customer numbers.
    /// </summary>
    public virtual bool CustomerNumberExists(EntityHelper entityHelper, uint? fkNaw, uint? customerNumber)
    {
        if (!customerNumber.HasValue) return false;
        return
        entityHelper.Count<SrvNawEntity>(
            (SrvNawFields.Inactive == null | SrvNawFields.Inactive == 0) &
            SrvNawFields.CustomerNumber == customerNumber &
            SrvNawFields.Id != fkNaw
        ) > 0;
    }

    /// <summary>
    /// Empty hook for subclasses to copy extra fields from the model onto the entity.
    /// </summary>
    protected virtual void SyncNawDetailsAdditional(EntityHelper entityHelper, iAccountModel account, SrvNawEntity naw, T model)
    {
    }

    /// <summary>
    /// Numbers in the model are normalised in place before matching. Each non-empty number is
    /// matched by Id to one of this record's rows that is not removed, or else becomes a new row.
    /// Stored rows left unmatched are soft-removed by setting DateRemoved rather than deleted.
    /// </summary>
    protected virtual bool SyncPhonenumbers(EntityHelper entityHelper, SrvNawEntity naw, T model)
    {
        int changedCounter = 0;

        NawModelValidationExtensions.NormalizePhonenumbers(PhoneNumberUtilWithCountry, model.Phonenumbers);

        List<SrvNawPhoneEntity> collection = entityHelper.FetchCollection<SrvNawPhoneEntity>(SrvNawPhoneFields.FkSrvNaw == naw.Id & SrvNawPhoneFields.DateRemoved == null);
        List<SrvNawPhoneEntity> stored = new List<SrvNawPhoneEntity>();
        // A null or empty list skips the loop, so every stored number is soft-removed.
        if (!model.Phonenumbers.IsEmpty())
        {
            foreach (NawPhonenumberModel number in model.Phonenumbers)
            {
                if (!string.IsNullOrEmpty(number.Phonenumber))
                {
                    // Matching is by Id only, so a number whose Id is not among this record's rows
                    // creates a new row instead of moving another record's row.
                    SrvNawPhoneEntity phone = collection.FirstOrDefault(e => number.Id == e.Id) ?? new SrvNawPhoneEntity
                    {
                        FkSrvNaw = naw.Id,
                    };
                    phone.Phonenumber = number.Phonenumber;
                    phone.FkRole = number.FkRole;
                    if (phone.IsDirty)
                    {
                        phone.Save(entityHelper);
                        changedCounter++;
                    }
                    if (!string.IsNullOrEmpty(phone.Phonenumber))
                    {
                        stored.Add(phone);
                    }
                }
            }
        }

        // For example with stored rows 3 and 4 and a model holding row 3 plus one new number, row
        // 3 is updated if changed, a new row is inserted and row 4 gets DateRemoved.
        foreach (SrvNawPhoneEntity entity in collection.Where(e => !stored.Contains(e)))
        {
            entity.DateRemoved = DateTime.Now;
            entity.Save(entityHelper);
            changedCounter++;
        }

        // The single-number columns on the record are cleared on every sync, which can leave the
        // record dirty for the second save in SaveNawDetails.
        naw.Phone = null;
        naw.Phonemob = null;

        return changedCounter > 0;
    }

    /// <summary>
    /// Tags are looked up by their text and created when missing, and each tag ends up with one
    /// link to the record, reusing an existing link where there is one. Unlike phone numbers, links
    /// no longer wanted are deleted outright.
    /// </summary>
    protected virtual bool SyncTags(EntityHelper helper, SrvNawEntity naw, T model)
    {
        int changedCounter = 0;
        // No tags in the model removes every link, and the change flag comes from the number of
        // rows deleted.
        if (model.Tags.IsEmpty())
        {
            changedCounter += helper.DeleteEntities<SrvNawTagsEntity>(SrvNawTagsFields.FkSrvNaw == naw.Id);
            return changedCounter > 0;
        }
        List<SrvNawTagsEntity> collection = helper.FetchCollection<SrvNawTagsEntity>(SrvNawTagsFields.FkSrvNaw == naw.Id);
        List<SrvNawTagsEntity> stored = new List<SrvNawTagsEntity>();
        foreach (string tag in model.Tags)
        {
            TagEntity tagEntity = helper.FetchEntity<TagEntity>(TagFields.Tag == tag);
            // A tag created just now cannot have a link yet, so its link is made directly without
            // checking the stored collection.
            if (!tagEntity.Exists())
            {
                tagEntity = new TagEntity()
                {
                    Tag = tag,
                    DateCreated = DateTime.Now,
                    DateModified = DateTime.Now
                };
                tagEntity.Save(helper);
                SrvNawTagsEntity newTag = new()
                {
                    FkCmsTag = tagEntity.Id,
                    FkSrvNaw = naw.Id,
                    DateModified = DateTime.Now
                };
                newTag.Save(helper);

                stored.Add(newTag);
                changedCounter++;
            }
            else if (stored.FirstOrDefault(s => s.FkCmsTag == tagEntity.Id) == null)
            {
                SrvNawTagsEntity entity = collection.FirstOrDefault(e => e.FkCmsTag == tagEntity.Id);
                if (!entity.Exists())
                {
                    entity = new SrvNawTagsEntity()
                    {
                        FkCmsTag = tagEntity.Id,
                        FkSrvNaw = naw.Id,
                        DateModified = DateTime.Now
                    };
                    entity.Save(helper);
                    changedCounter++;
                }
                stored.Add(entity);
            }
        }

        // Links not in stored belong to tags no longer in the model.
        foreach (SrvNawTagsEntity entity in collection)
        {
            if (!stored.Contains(entity))
            {
                helper.Delete(entity);
                changedCounter++;
            }
        }
        return changedCounter > 0;
    }

    /// <summary>
    /// Builds a bare organisation holding only the name, for companies entered by hand; it is saved
    /// at once so its id can be linked, and no source is set.
    /// </summary>
    protected virtual SrvNawEntity InlineAddedCompany(EntityHelper entityHelper, SimpleNawModel model)
    {
        SrvNawEntity entity = new SrvNawEntity()
        {
            Nawtype = SrvNawNawtype.organisation,
            Description = model.Name,
            Datecreated = DateTime.Now,
            DateModified = DateTime.Now
        };
        entity.Save(entityHelper);
        return entity;
    }
    /// <summary>
    /// Only contacts keep company links; for an organisation, or a contact with no companies, every
    /// open link is ended. Each company must be an existing organisation, and other ids are
    /// skipped. Open links are matched by company, new ones are created, and unmatched open links
    /// get DateEnd. Each saved or ended link adds an event for this record's thread, and a saved
    /// link also adds one on the company's thread.
    /// </summary>
    protected virtual bool SyncCompanies(NawMessageThreadContext context, List<ThreadEventEntity> eventItems, SrvNawEntity naw, T model, HashSet<uint> mutatedNaw)
    {
        int changedContacts = 0;

        EntityHelper entityHelper = context.entityHelper;
        // The contact's default email and phone ids, fetched at most once and shared by every new
        // link in this call.
        uint? fkEmail = null;
        uint? fkPhone = null;
        List<SrvNawCompanyEntity> collection = entityHelper.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == naw.Id & SrvNawCompanyFields.DateEnd == null);
        List<SrvNawCompanyEntity> stored = new List<SrvNawCompanyEntity>();
        if (naw.Nawtype != SrvNawNawtype.organisation && !model.Companies.IsEmpty())
        {
            // Ids already fetched, including those that turned out not to be organisations, so
            // each company id is looked up only once.
            List<uint> storedCache = new();
            foreach (NawRelatedCompanyModel company in model.Companies)
            {
                SrvNawEntity companyEntity = null;

                // When manual companies are allowed, an entry without an id creates a new
                // organisation first, and its id is written back into the model; otherwise such
                // an entry is skipped.
                if (AllowManualAddedCompanies && !company.Id.HasValue)
                {
                    companyEntity = InlineAddedCompany(entityHelper, company);
                    mutatedNaw.Add(companyEntity.Id);
                    company.Id = companyEntity.Id;
                }
                else if (stored.FirstOrDefault(c => c.FkSrvNawCompany == company.Id) is not null)
                {
                    continue;
                }
                else if (!company.Id.HasValue || storedCache.Contains(company.Id.Value))
                {
                    continue;
                }

                // A company created by hand reaches this fetch too, with its new id, and is then
                // linked like any other.
                companyEntity = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == company.Id & SrvNawFields.Nawtype == SrvNawNawtype.organisation);
                storedCache.Add(company.Id.Value);

                // An id that is not an organisation, or does not exist, adds no link, and any open
                // link to it is ended below.
                if (companyEntity.Exists())
                {
                    SrvNawCompanyEntity entity = collection.FirstOrDefault(e => e.FkSrvNawCompany == company.Id);
                    if (entity == null)
                    {
                        entity = new SrvNawCompanyEntity()
                        {
                            FkSrvNaw = naw.Id,
                            FkSrvNawCompany = company.Id,
                            FkPreferredEmail = fkEmail ?? (fkEmail = entityHelper.FetchEntity<SrvNawEmailEntity>(SrvNawEmailFields.FkSrvNaw == naw.Id, new OrderByCollection(SrvNawEmailFields.IsDefault, OrderByDirection.Desc))?.Id),
                            FkPreferredPhone = fkPhone ?? (fkPhone = entityHelper.FetchEntity<SrvNawPhoneEntity>(SrvNawPhoneFields.FkSrvNaw == naw.Id & SrvNawPhoneFields.DateRemoved == null)?.Id),
                            DateStart = DateTime.Now
                        };
                    }
                    // Taken before the save so both events can say whether the link was added or
                    // updated.
                    bool addRelationEvent = entity.IsNew;

                    if (!entity.DateStart.HasValue) entity.DateStart = DateTime.Now;
                    entity.Role = company.Role.NormalizeResponse(SrvNawCompanyFields.Role);
                    // A preference from the model wins. A new link without one falls back to the
                    // contact's defaults, while an existing link without one is cleared. For
                    // example a new link with no preferred phone gets the default phone, but
                    // saving that same model again sets the link's phone to null.
                    entity.FkPreferredPhone = company.FkPreferredPhone ?? (addRelationEvent ? fkPhone : null);
                    entity.FkPreferredEmail = company.FkPreferredEmail ?? (addRelationEvent ? fkEmail : null);

                    // Events are written only when the link changed, so saving links that did not
                    // change leaves both threads alone.
                    if (entity.IsDirty)
                    {
                        entity.Save(entityHelper);
                        changedContacts++;

                        eventItems.Add(new MsgThreadSrvNawRelatedEntity()
                        {
                            FkSrvNawRelated = entity.Id,
                            FkSrvNawContact = naw.Id,
                            FkPreferredEmail = entity.FkPreferredEmail,
                            FkPreferredPhone = entity.FkPreferredPhone,
                            FkSrvNawOrganisation = entity.FkSrvNawCompany,
                            State = addRelationEvent ? MsgThreadSrvNawRelatedState.Add : MsgThreadSrvNawRelatedState.Update,
                            Description = addRelationEvent ? "Relation to " + companyEntity.Description + " added" : "Relation to " + companyEntity.Description + " updated"
                        });

                        AddRelationUpdateEventForCompany(context, naw, entity, addRelationEvent ? MsgThreadSrvNawRelatedState.Add : MsgThreadSrvNawRelatedState.Update);
                    }

                    stored.Add(entity);
                    // Every kept company counts as mutated, even when its link did not change.
                    mutatedNaw.Add(entity.FkSrvNawCompany.Value);
                }
            }
        }
        // The remainder is each open link the model no longer names; these are ended with DateEnd
        // rather than deleted, so OverviewContacts can still show them with IncludeHistory.
        foreach (SrvNawCompanyEntity entity in collection.Except(stored))
        {
            entity.DateEnd = DateTime.Now;
            entity.Save(entityHelper);
            SrvNawEntity companyEntity = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == entity.FkSrvNawCompany & SrvNawFields.Nawtype == SrvNawNawtype.organisation);
            eventItems.Add(new MsgThreadSrvNawRelatedEntity()
            {
                FkSrvNawRelated = entity.Id,
                FkSrvNawContact = entity.FkSrvNaw,
                FkPreferredEmail = entity.FkPreferredEmail,
                FkPreferredPhone = entity.FkPreferredPhone,
                FkSrvNawOrganisation = entity.FkSrvNawCompany,
                State = MsgThreadSrvNawRelatedState.Delete,
                Description = companyEntity.Exists() ? "Relation to " + companyEntity.Description + " deleted" : null
            });
            changedContacts++;
            mutatedNaw.Add(entity.FkSrvNawCompany.Value);
        }

        return changedContacts > 0;
    }

    /// <summary>
    /// Writes the mirror event on the company's own thread, naming the contact, through the
    /// caller's helper. Any state other than Update or Add is described as removed.
    /// </summary>
    protected virtual void AddRelationUpdateEventForCompany(NawMessageThreadContext contactContext, SrvNawEntity naw, SrvNawCompanyEntity existingRelationEntity, MsgThreadSrvNawRelatedState update)
    {
        using NawMessageThreadContext context = NawMessageThreadService.GetThreadByOriginWithExistingHelper(contactContext.entityHelper, contactContext.Account, existingRelationEntity.FkSrvNawCompany);
        context.AddEvent(new List<ThreadEventEntity>
        {
            new MsgThreadSrvNawRelatedEntity
            {
                FkSrvNawRelated = existingRelationEntity.Id,
                FkSrvNawContact = naw.Id,
                FkSrvNawOrganisation = existingRelationEntity.FkSrvNawCompany,
                State = update,
                Description = update switch
                {
                    MsgThreadSrvNawRelatedState.Update => $"Relation to {naw.Description} updated",
                    MsgThreadSrvNawRelatedState.Add => $"Relation to {naw.Description} added",
                    _ => $"Relation to {naw.Description} is removed",
                }
            }
        });
    }

    /// <summary>
    /// An empty list deletes every address row and clears the Email column. Otherwise each address
    /// is matched without regard to case, first against rows already handled in this call, so a
    /// repeated address reuses one row, then against stored rows, else a new row is made. Stored
    /// rows left unmatched are deleted.
    /// </summary>
    protected virtual bool SyncEmail(EntityHelper helper, SrvNawEntity naw, T model)
    {
        int changedCounter = 0;

        if (model.EmailAddresses.IsEmpty())
        {
            changedCounter += helper.DeleteEntities<SrvNawEmailEntity>(SrvNawEmailFields.FkSrvNaw == naw.Id);
            naw.Email = null;
        }
        else
        {
            List<SrvNawEmailEntity> collection = helper.FetchCollection<SrvNawEmailEntity>(SrvNawEmailFields.FkSrvNaw == naw.Id);
            List<SrvNawEmailEntity> stored = new List<SrvNawEmailEntity>();
            bool defaultSet = false;
            foreach (NawEmailModel emailAdres in model.EmailAddresses)
            {
                SrvNawEmailEntity entity =
                    stored.FirstOrDefault(s => string.Equals(s.Email, emailAdres.Email, StringComparison.OrdinalIgnoreCase));
                if (entity == null)
                {
                    entity =
                        collection.FirstOrDefault(e => string.Equals(e.Email, emailAdres.Email, StringComparison.OrdinalIgnoreCase)) ??
                        new SrvNawEmailEntity
                        {
                            Email = emailAdres.Email,
                            FkSrvNaw = naw.Id,
                            DateModified = DateTime.Now
                        };
                    // The default flag is reset only when a row is first picked up, so at most one
                    // row ends up default: the first model entry with IsDefault true. For example
                    // [a default, b default] leaves a default and b null, and with no entry marked
                    // no row is default.
                    entity.IsDefault = null;
                }
                if (!defaultSet && emailAdres.IsDefault == true)
                {
                    entity.IsDefault = true;
                    defaultSet = true;
                }
                entity.FkRole = emailAdres.FkRole;
                if (entity.IsDirty)
                {
                    entity.DateModified = DateTime.Now;
                    entity.Save(helper);
                    changedCounter++;
                }
                // A row is added once, so an address repeated in the model is not kept twice.
                if (!string.IsNullOrEmpty(entity.Email) && !stored.Contains(entity))
                {
                    stored.Add(entity);
                }
            }

            foreach (SrvNawEmailEntity entity in collection)
            {
                if (!stored.Contains(entity))
                {
                    helper.Delete(entity);
                    changedCounter++;
                }
            }
            // The Email column is cleared on both branches.
            naw.Email = null;
        }

        return changedCounter > 0;
    }

    /// <summary>
    /// Lists customers: current, active records with a customer number, highest number first, with
    /// their phone numbers that are not removed and paging applied in the query.
    /// </summary>
    public virtual List<NawCustomerExportModel> OverviewCustomers(iPagerModel pager)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        EntityProjector<NawCustomerExportModel> projector = EntityProjector<NawCustomerExportModel>.CreateFromModel();
        Query query = new Query()
            .SetTable(SrvNawFields.Table)
            .AddJoin(SrvNawFields.Relations.Phonenumbers, JoinType.Left_outer_join, SrvNawPhoneFields.DateRemoved == null)
            .AddCondition(SrvNawFields.CustomerNumber != null)
            .AddCondition(SrvNawFields.Inactive == null | SrvNawFields.Inactive == 0)
            .AddCondition(SrvNawFields.PkHistory == null)
            .AddOrder(SrvNawFields.CustomerNumber, OrderByDirection.Desc)
            .AddGroupingAndFields(projector)
            .UsePager(pager);

        return projector.Merge(entityHelper, query);
    }
    /// <summary>
    /// Builds the combined model in memory only and saves nothing. For single values naw1 wins and
    /// naw2 fills the gaps. Id and Inactive are null, so saving the result creates a new active
    /// record. Two known birthdays that differ throw, as does a type set on naw1 that differs from
    /// naw2's; a null type on naw1 is not checked.
    /// </summary>
    public virtual INawModel Merge(INawModel naw1, INawModel naw2)
    {
        if (naw1.BirthDay != null && naw2.BirthDay != null && naw1.BirthDay != naw2.BirthDay)
        {
            throw new Exception("Naw's have different birthdays. Please validate if these are allowed to be merged. If true, then removed the invalid birthday");
        }
        if (naw1.Nawtype != null && naw1.Nawtype != naw2.Nawtype)
        {
            throw new Exception("Naw's are from different types. These can't merge");
        }

        T merged = new T()
        {
            Id = null,
            Inactive = null,
            Name = naw1.Name ?? naw2.Name,
            Nawtype = naw1.Nawtype ?? naw2.Nawtype,
            CreditorNumber = naw1.CreditorNumber ?? naw2.CreditorNumber,
            CustomerNumber = naw1.CustomerNumber ?? naw2.CustomerNumber,
            Surname = naw1.Surname ?? naw2.Surname,
            Prefix = naw1.Prefix ?? naw2.Prefix,
            FirstNames = naw1.FirstNames ?? naw2.FirstNames,
            Initials = naw1.Initials ?? naw2.Initials,
            Address1 = naw1.Address1 ?? naw2.Address1,
            Address2 = naw1.Address2 ?? naw2.Address2,
            Zipcode = naw1.Zipcode ?? naw2.Zipcode,
            City = naw1.City ?? naw2.City,
            State = naw1.State ?? naw2.State,
            FkIso3166 = naw1.FkIso3166 ?? naw2.FkIso3166,
            InvoiceEmail = naw1.InvoiceEmail ?? naw2.InvoiceEmail,
            Gender = naw1.Gender ?? naw2.Gender,
            Website = naw1.Website ?? naw2.Website,
            TaxNumber = naw1.TaxNumber ?? naw2.TaxNumber,
            ChamberOfCommerce = naw1.ChamberOfCommerce ?? naw2.ChamberOfCommerce,
            Iban = naw1.Iban ?? naw2.Iban,
            BIC = naw1.BIC ?? naw2.BIC,
            Blacklisted = naw1.Blacklisted ?? naw2.Blacklisted,
            BirthDay = naw1.BirthDay ?? naw2.BirthDay,
            BirthPlace = naw1.BirthPlace ?? naw2.BirthPlace,
            FkBirthCountry = naw1.FkBirthCountry ?? naw2.FkBirthCountry,
            Companies = naw1.Companies.Combine(naw2.Companies),
            Comment = new List<string>() { naw1.Comment, naw2.Comment }.Combine("\n\n---------------------\n\n"),
            Tags = naw1.Tags.CombineIgnoreCase(naw2.Tags),
            EmailAddresses = naw1.EmailAddresses.Combine(naw2.EmailAddresses),
            Phonenumbers = naw1.Phonenumbers.Combine(naw2.Phonenumbers),
        };

        return merged;
    }

    public virtual List<SimpleNawModel> FetchCurrentRecords(EntityHelper entityHelper, List<SimpleNawModel> mergeNaw)
    {
        return FetchCurrentRecords(entityHelper, mergeNaw, null);
    }
    /// <summary>
    /// Loads the current rows for the requested ids and throws unless there is exactly one row for
    /// each request. A record already merged away has PkHistory set and is not found, an empty
    /// request throws, and a repeated id fails too: ids [5, 5] give one row against a count of two.
    /// </summary>
    public virtual List<SimpleNawModel> FetchCurrentRecords(EntityHelper entityHelper, List<SimpleNawModel> mergeNaw, Action<iEntityField> onRegisterUsage)
    {
        List<SimpleNawModel> entryRows = entityHelper.FetchProjection<SimpleNawModel>(EntityProjectorMapping<SimpleNawModel>.CreateFromModel(), SrvNawFields.Id == mergeNaw.Select(m => m.Id).ToList() & SrvNawFields.PkHistory == null);
        // The optional callback is handed the field this step queries on.
        onRegisterUsage?.Invoke(SrvNawFields.Id);
        if (entryRows.Count == 0 || entryRows.Count != mergeNaw.Count)
        {
            throw new Exception("Records don't match requested NAW");
        }

        return entryRows;
    }

    protected virtual void resetPrimaryKey(iEntity entity)
    {
        var primaryKey = entity.MetaDataTable.PrimaryKey;
        entity.SetValue(primaryKey, null);
    }

    public virtual INawModel MergeFinal(EntityHelper entityHelper, CmsRequestContext requestContext, INawModel model, List<SimpleNawModel> mergeNaw)
    {
        return MergeFinal(entityHelper, requestContext, model, mergeNaw, null);
    }
    /// <summary>
    /// Runs a complete merge on the caller's helper and returns the new record's details. The
    /// caller supplies the combined model, for example from Merge, and the records it replaces.
    /// </summary>
    public virtual INawModel MergeFinal(EntityHelper entityHelper, CmsRequestContext requestContext, INawModel model, List<SimpleNawModel> mergeNaw, Action<iEntityField> onRegisterUsage)
    {
        // Either every record is an organisation or none is; a set of contacts gives a count of 0
        // and passes.
        int countOrganisations = mergeNaw.Count(n => n.Nawtype == SrvNawNawtype.organisation);
        if (countOrganisations != 0 && countOrganisations != mergeNaw.Count)
        {
            throw new Exception("Can't merge multiple naw types");
        }
        bool isOrganisation = countOrganisations > 0;

        // The sources are made inactive before the new record is saved, so its customer and
        // creditor numbers, which the number checks compare only against active records, do not
        // clash with the records it replaces. A missing id throws, possibly after earlier records
        // were already deactivated.
        foreach (SimpleNawModel deactivateNaw in mergeNaw)
        {
            SrvNawEntity entity = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == deactivateNaw.Id);
            if (!entity.Exists())
            {
                throw new Exception("Invalid NAW");
            }
            entity.Inactive = true;
            entity.DateModified = DateTime.Now;
            entity.Save(entityHelper);
        }
        // Saved with the default source first; the direct update then overwrites FkSource with the
        // merge source.
        uint fkNawNew = SaveNaw(requestContext, entityHelper, (T)model);
        entityHelper.UpdateDirect(new SrvNawEntity
        {
            FkSource = GetSource(entityHelper, NawSourceMerged).Id,
        }, SrvNawFields.Id == fkNawNew);

        onRegisterUsage?.Invoke(SrvNawFields.Id);
        onRegisterUsage?.Invoke(SrvNawEmailFields.Id);

        using (NawMessageThreadContext context = NawMessageThreadService.GetThreadByOriginWithExistingHelper(entityHelper, requestContext.Account, fkNawNew))
        {
            // A thread created just now is saved so it has an Id before events from the merged
            // threads are moved onto it.
            if (context.msgThread.IsNew)
            {
                context.msgThread.ModifiedBy = requestContext.Account.Id;
                context.msgThread.ModifiedOn = DateTime.Now;
                context.msgThread.Save(entityHelper);
            }

            // Each merged record gets PkHistory, its events and related rows moved to the new
            // record, and a Merge mutation.
            foreach (uint fkNawMerged in mergeNaw.Select(n => n.Id.Value).ToList())
            {
                MergeNawDetails(entityHelper, requestContext, context, fkNawNew, fkNawMerged, isOrganisation, onRegisterUsage);
                NawMutationHandler.AddMutation(requestContext, entityHelper, fkNawMerged, TypeOfMutation.Merge);
            }
        }

        // Company links are handled once for all merged records together, after the loop has
        // finished.
        MergeCompanyRelation(entityHelper, fkNawNew, mergeNaw, onRegisterUsage);

        return GetDetails(entityHelper, fkNawNew);
    }
    protected virtual void MergeNawDetails(EntityHelper entityHelper, CmsRequestContext requestContext, NawMessageThreadContext context, uint fkNawNew, uint fkNawMerged, bool isOrganisation)
    {
        MergeNawDetails(entityHelper, requestContext, context, fkNawNew, fkNawMerged, isOrganisation, null);
    }
    protected virtual void MergeNawDetails(EntityHelper entityHelper, CmsRequestContext requestContext, NawMessageThreadContext context, uint fkNawNew, uint fkNawMerged, bool isOrganisation, Action<iEntityField> onRegisterUsage)
    {
        // Setting PkHistory hides the old record from every query that requires a null PkHistory,
        // such as the overview, indexing and FetchCurrentRecords.
        entityHelper.UpdateDirect(new SrvNawEntity { PkHistory = fkNawNew, DateModified = DateTime.Now }, SrvNawFields.Id == fkNawMerged);
        onRegisterUsage?.Invoke(SrvNawFields.PkHistory);
        MergeThreadEvents(entityHelper, requestContext, context, fkNawMerged);
        MergeLeads(entityHelper, fkNawNew, fkNawMerged, onRegisterUsage);
        MergeNotEqual(entityHelper, fkNawNew, fkNawMerged, onRegisterUsage);
        MergeFollowups(entityHelper, fkNawNew, fkNawMerged, onRegisterUsage);
        // Rooms are only moved when the merged records are organisations.
        if (isOrganisation)
        {
            MergeCompanyRooms(entityHelper, fkNawNew, fkNawMerged, onRegisterUsage);
        }
    }

    /// <summary>
    /// A merged record without a saved thread has no events to move, so the new, unsaved thread
    /// built for it is skipped. Otherwise every event is moved to the new thread in one direct
    /// update.
    /// </summary>
    protected virtual void MergeThreadEvents(EntityHelper entityHelper, CmsRequestContext requestContext, NawMessageThreadContext context, uint fkNawMerged)
    {
        using NawMessageThreadContext threadMerged = NawMessageThreadService.GetThreadByOriginWithExistingHelper(entityHelper, requestContext.Account, fkNawMerged);
        if (threadMerged.msgThread.IsNew) return;

        uint mergeThreadId = threadMerged.msgThread.Id;
        entityHelper.UpdateDirect(new MsgThreadEventEntity() { FkThread = context.msgThread.Id }, MsgThreadEventFields.FkThread == mergeThreadId);
    }
    protected virtual bool MergeCompanyRooms(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged)
    {
        return MergeCompanyRooms(entityHelper, fkNawNew, fkNawMerged, null);
    }
    /// <summary>
    /// Each room row of the merged record has its Id cleared and its owner set to the new record
    /// before it is saved. Follow-ups and leads below follow the same pattern. Returns whether any
    /// row was handled.
    /// </summary>
    protected virtual bool MergeCompanyRooms(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged, Action<iEntityField> onRegisterUsage)
    {
        int counter = 0;
        List<SrvNawCompanyRoomEntity> collection = entityHelper.FetchCollection<SrvNawCompanyRoomEntity>(SrvNawCompanyRoomFields.FkSrvNaw == fkNawMerged);
        foreach (SrvNawCompanyRoomEntity entity in collection)
        {
            entity.SetProperty(c => c.Id, null);
            entity.FkSrvNaw = fkNawNew;
            entity.Save(entityHelper);
            counter++;
        }
        onRegisterUsage?.Invoke(SrvNawCompanyRoomFields.FkSrvNaw);
        return counter > 0;
    }
    protected virtual bool MergeCompanyRelation(EntityHelper entityHelper, uint? fkNawNew, List<SimpleNawModel> mergeNaw)
    {
        return MergeCompanyRelation(entityHelper, fkNawNew, mergeNaw, null);
    }
    protected virtual bool MergeCompanyRelation(EntityHelper entityHelper, uint? fkNawNew, List<SimpleNawModel> mergeNaw, Action<iEntityField> onRegisterUsage)
    {
        int counter = 0;
        // Distinct ids keep the IN lists short, and the order of mergeNaw does not matter.
        List<uint?> mergedRedords = mergeNaw.Select(m => m.Id).Distinct().ToList();

        List<SrvNawCompanyEntity> collection = entityHelper.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == mergedRedords);
        // The owner is changed only in memory, so that the grouping below keys on the new record's
        // id.
        foreach (SrvNawCompanyEntity entity in collection)
        {
            entity.FkSrvNaw = fkNawNew;
        }
        onRegisterUsage?.Invoke(SrvNawCompanyFields.FkSrvNaw);

        List<SrvNawCompanyEntity> collectionFkNawCompany = entityHelper.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNawCompany == mergedRedords);
        foreach (SrvNawCompanyEntity entity in collectionFkNawCompany)
        {
            entity.FkSrvNawCompany = fkNawNew;
        }
        onRegisterUsage?.Invoke(SrvNawCompanyFields.FkSrvNawCompany);

        // Relations from every merged record are pooled, and then only the open ones (DateEnd
        // null) are rebuilt. They are deduplicated on a key of company, contact and role, with a
        // null role written as "none". For example, 9-5-manager and 9-5-none stay apart, while two
        // 9-5-manager rows become one row whose DateStart is the earliest of the two. A link that
        // the merged record's own save already made from its Companies is kept and takes that
        // DateStart, rather than being made a second time.
        List<SrvNawCompanyEntity> current = entityHelper.FetchCollection<SrvNawCompanyEntity>(SrvNawCompanyFields.FkSrvNaw == fkNawNew & SrvNawCompanyFields.DateEnd == null);
        foreach (SrvNawCompanyEntity entity in collection
            .Concat(collectionFkNawCompany)
            .Where(r => !r.DateEnd.HasValue)
            .GroupBy(r => $"{r.FkSrvNawCompany}-{r.FkSrvNaw}-{r.Role ?? "none"}")
            .Select(g => new SrvNawCompanyEntity()
            {
                FkSrvNaw = g.First().FkSrvNaw,
                FkSrvNawCompany = g.First().FkSrvNawCompany,
                Role = g.First().Role,
                DateStart = g.Min(c => c.DateStart),
            })
            .ToList())
        {
            // An open link of the new record, made when its Companies were saved, is matched on
            // company and role only.
            SrvNawCompanyEntity existing = current.FirstOrDefault(c => c.FkSrvNawCompany == entity.FkSrvNawCompany && c.Role == entity.Role);
            if (existing != null) existing.DateStart = entity.DateStart;
            (existing ?? entity).Save(entityHelper);
            counter++;
        }
        return counter > 0;
    }
    protected virtual bool MergeFollowups(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged)
    {
        return MergeFollowups(entityHelper, fkNawNew, fkNawMerged, null);
    }
    protected virtual bool MergeFollowups(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged, Action<iEntityField> onRegisterUsage)
    {
        int counter = 0;
        List<SrvNawFollowUpEntity> collection = entityHelper.FetchCollection<SrvNawFollowUpEntity>(SrvNawFollowUpFields.FkSrvNaw == fkNawMerged);
        foreach (SrvNawFollowUpEntity entity in collection)
        {
            entity.SetProperty(e => e.Id, null);
            entity.FkSrvNaw = fkNawNew;
            entity.DateModified = DateTime.Now;
            entity.Save(entityHelper);
            counter++;
        }
        onRegisterUsage?.Invoke(SrvNawFollowUpFields.FkSrvNaw);
        return counter > 0;
    }
    protected virtual bool MergeLeads(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged)
    {
        return MergeLeads(entityHelper, fkNawNew, fkNawMerged, null);
    }
    protected virtual bool MergeLeads(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged, Action<iEntityField> onRegisterUsage)
    {
        int counter = 0;
        List<SrvNawLeadsEntity> collection = entityHelper.FetchCollection<SrvNawLeadsEntity>(SrvNawLeadsFields.FkNaw == fkNawMerged);
        foreach (SrvNawLeadsEntity entity in collection)
        {
            entity.SetProperty(e => e.Id, null);
            entity.FkNaw = fkNawNew;
            entity.DateModified = DateTime.Now;
            entity.Save(entityHelper);
            counter++;
        }
        onRegisterUsage?.Invoke(SrvNawLeadsFields.FkNaw);
        return counter > 0;
    }
    protected virtual void MergeNotEqual(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged)
    {
        MergeNotEqual(entityHelper, fkNawNew, fkNawMerged, null);
    }
    /// <summary>
    /// Each not-equal mark that names the merged record is copied to the new record against the
    /// other side. For example a mark 3-8, with 8 merged into 20, adds a mark 3-20, and the old
    /// mark is left as it is.
    /// </summary>
    protected virtual void MergeNotEqual(EntityHelper entityHelper, uint? fkNawNew, uint? fkNawMerged, Action<iEntityField> onRegisterUsage)
    {
        List<SrvNawNotequalEntity> inequal = entityHelper.FetchCollection<SrvNawNotequalEntity>(SrvNawNotequalFields.FkSrvNawLeft == fkNawMerged | SrvNawNotequalFields.FkSrvNawRight == fkNawMerged);
        foreach (SrvNawNotequalEntity inequalEntity in inequal)
        {
            uint? fkLeftkNew = inequalEntity.FkSrvNawLeft == fkNawMerged ? inequalEntity.FkSrvNawRight : inequalEntity.FkSrvNawLeft;
            AddNotEqual(entityHelper, fkNawNew, fkLeftkNew);
        }
        onRegisterUsage?.Invoke(SrvNawNotequalFields.FkSrvNawLeft);
        onRegisterUsage?.Invoke(SrvNawNotequalFields.FkSrvNawRight);
    }

    /// <summary>
    /// Lists pairs of contacts whose names are exactly equal, as possible duplicates. The self-join
    /// keeps pairs of the same type with different ids, both current and both active, and the left
    /// join to the not-equal table with a null mark Id drops pairs already marked as different.
    /// </summary>
    public virtual List<NawDuplicationModel> MatchNames(NawAutoloadModel pager)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        iMetaDataField naw_left = SrvNawFields.Id.Alias("naw_left");
        iMetaDataField naw_right = SrvNawFields.Id.Alias("naw_right");
        iMetaDataField naw_left_name = SrvNawFields.Name.Alias("naw_left");
        iMetaDataField naw_right_name = SrvNawFields.Name.Alias("naw_right");
        iMetaDataField naw_left_birthday = SrvNawFields.BirthDate.Alias("naw_left");
        iMetaDataField naw_right_birthday = SrvNawFields.BirthDate.Alias("naw_right");
        iMetaDataField pk_left = SrvNawFields.PkHistory.Alias("naw_left");
        iMetaDataField pk_right = SrvNawFields.PkHistory.Alias("naw_right");
        iMetaDataField inactive_left = SrvNawFields.Inactive.Alias("naw_left");
        iMetaDataField inactive_right = SrvNawFields.Inactive.Alias("naw_right");
        iMetaDataField naw_left_type = SrvNawFields.Nawtype.Alias("naw_left");
        iMetaDataField naw_right_type = SrvNawFields.Nawtype.Alias("naw_right");

        // The first alias is the base table; the inner join attaches the second alias on equal
        // names.
        Query query = new Query()
            .SetTable(naw_left.Parent)
            .AddJoin(new Join(JoinType.Inner, naw_right_name, naw_left_name,
                            new ConditionCollection()
                                .Add(new ConditionFieldEqual(naw_left_type, naw_right_type))
                                .Add(new ConditionFieldEqual(naw_left, false, naw_right))
                                .Add(
                                    new ConditionCollection()
                                        .Add(new Condition(pk_left, ConditionType.Isnull))
                                        .Add(new Condition(pk_right, ConditionType.Isnull))
                                )
                                .Add(
                                    new ConditionCollection()
                                        .Add(new Condition(inactive_left, ConditionType.Isnull))
                                        .AddWithOr(new Condition(inactive_left, ConditionType.Equal, 0))
                                )
                                .Add(
                                    new ConditionCollection()
                                        .Add(new Condition(inactive_right, ConditionType.Isnull))
                                        .AddWithOr(new Condition(inactive_right, ConditionType.Equal, 0))
                                )
                        )
                )
            .AddJoin(new Join(JoinType.Left_outer_join, SrvNawNotequalFields.FkSrvNawLeft.Field, naw_left,
                                new ConditionCollection(WhereCondition.Where)
                                    .Add(new ConditionFieldEqual(WhereCondition.Where, SrvNawNotequalFields.FkSrvNawRight.Field, naw_right))
                    )
                )
            .AddCondition(new Condition(naw_left_type, ConditionType.Equal, SrvNawNawtype.contact))
            .AddCondition(SrvNawNotequalFields.Id == null)
            .AddOrder(naw_left_name)
            ;
        query.AddField(naw_left)
            .AddField(naw_right)
            .AddField(naw_left_name)
            .AddField(naw_left_birthday)
            .AddField(naw_right_birthday)
            .AddField(SrvNawNotequalFields.Table);

        List<NawDuplicationModel> models = new();

        // Rows are handled one by one as they are read, which is where the pair and birthday
        // checks run.
        entityHelper.FetchWithDelegate(query, (int rec, Dictionary<iMetaDataField, object> values) =>
        {
            uint fkNawLeft = values.ByField<uint>(naw_left);
            uint fkNawRight = values.ByField<uint>(naw_right);

            // The self-join yields each pair twice, as (A,B) and (B,A). Only the row with the
            // smaller id left is taken, the order in which AddNotEqual stores a mark, so the join
            // to the not-equal table sees the pair whichever way round it was marked.
            if (fkNawLeft >= fkNawRight) return;

            var birthdayleft = values.ByField<DateTime?>(naw_left_birthday);
            var birthdayRight = values.ByField<DateTime?>(naw_right_birthday);
            // A pair whose two known birthdays differ is skipped here, as Merge refuses it. A pair
            // with a missing birthday on either side is always kept.
            if (birthdayleft.HasValue && birthdayRight.HasValue)
            {
                if (birthdayleft.Date() != birthdayRight.Date()) return;
            }

            // Looking up an existing model that holds both ids keeps one entry per pair. The
            // lookup is linear, so cost grows with the square of the result count.
            NawDuplicationModel model = models.FirstOrDefault(m => m.Naw.Contains(fkNawLeft) && m.Naw.Contains(fkNawRight));
            if (model == null)
            {
                model = new NawDuplicationModel()
                {
                    Name = values.ByField<string>(naw_left_name),
                    Naw = new List<uint> { fkNawLeft, fkNawRight }
                };
                models.Add(model);
            }
        });

        return models;
    }
    /// <summary>
    /// Ignores a missing id and a record paired with itself, and returns true once a row is saved.
    /// Each call inserts a new row.
    /// </summary>
    public virtual bool AddNotEqual(EntityHelper entityHelper, uint? fkNawLeft, uint? fkNawRight)
    {
        if (!fkNawLeft.HasValue || !fkNawRight.HasValue)
            return false;
        if (fkNawRight == fkNawLeft)
            return false;

        new SrvNawNotequalEntity()
        {
            // The pair is stored in a fixed order, with the smaller id on the left. For example,
            // (42, 17) and (17, 42) are both saved as Left=17, Right=42. MatchNames takes each pair
            // with the smaller id left, so keeping this order lets one row suppress the pair.
            FkSrvNawLeft = Math.Min(fkNawLeft.Value, fkNawRight.Value),
            FkSrvNawRight = Math.Max(fkNawLeft.Value, fkNawRight.Value),
            DateModified = DateTime.Now
        }.Save(entityHelper);
        return true;
    }
    /// <summary>
    /// True when a not-equal row exists for the pair in either order, so the caller need not sort
    /// the ids.
    /// </summary>
    public virtual bool IsMarkedAsEqual(EntityHelper entityHelper, uint? fkNawLeft, uint? fkNawRight)
    {
        return entityHelper.Count<SrvNawNotequalEntity>(
            (SrvNawNotequalFields.FkSrvNawLeft == fkNawLeft & SrvNawNotequalFields.FkSrvNawRight == fkNawRight) |
            (SrvNawNotequalFields.FkSrvNawLeft == fkNawRight & SrvNawNotequalFields.FkSrvNawRight == fkNawLeft)
            ) > 0;
    }

    /// <summary>
    /// Contacts linked to the organisation in pager.FkNaw, limited to current contact records and
    /// paged in the query. Ended links are left out unless the filter asks for history, and a
    /// missing filter counts as not asking.
    /// </summary>
    public virtual List<NawCompanyRelatedProjectorModel> OverviewContacts(CmsRequestContext requestContext, NawContactAutoloadModel pager)
    {
        if (!pager.FkNaw.HasValue) throw new Exception("Missing naw");

        using EntityHelper entityHelper = EntityHelper.Create();

        (EntityProjector<NawCompanyRelatedProjectorModel> projector, Query query) = OverviewContactsProjections();

        query = query.AddCondition(SrvNawFields.PkHistory == null & SrvNawCompanyFields.FkSrvNawCompany == pager.FkNaw.Value).UsePager(pager);
        if ((pager?.Filter ?? new()) is { } filters)
        {
            if (!(filters.IncludeHistory ?? false))
            {
                query.AddCondition(SrvNawCompanyFields.DateEnd == null);
            }
        }

        return projector.Merge(entityHelper, query);
    }
    /// <summary>
    /// The projected Inactive means the link has an end date, not the contact's own Inactive flag.
    /// The preferred email and phone joins are left outer, so links without them are kept.
    /// </summary>
    protected virtual (EntityProjector<NawCompanyRelatedProjectorModel> projector, Query query) OverviewContactsProjections()
    {
        EntityProjector<NawCompanyRelatedProjectorModel> projector = EntityProjector<NawCompanyRelatedProjectorModel>.CreateFromModel()
            .Add(m => m.Inactive, (m, values) => values.ByField<DateTime?>(SrvNawCompanyFields.DateEnd).HasValue); ;
        Query query = new Query()
            .SetTable(SrvNawFields.Table)
            .AddJoin(SrvNawFields.Relations.ContactCompanyRelation)
            .AddJoin(SrvNawCompanyFields.Relations.ContactEmail, JoinType.Left_outer_join)
            .AddJoin(SrvNawCompanyFields.Relations.ContactPhoneNumber, JoinType.Left_outer_join)
            .AddOrder(SrvNawFields.Surname)
            .AddGroupingAndFields(projector)
            ;

        return (projector, query);
    }

    /// <summary>
    /// Looks up one link by its id together with the contact's emails and phone numbers that are
    /// not removed; the projector folds the rows and the order gives a stable email and phone
    /// order.
    /// </summary>
    public virtual NawCompanyRelatedProjectorModel ContactDetails(CmsRequestContext requestContext, uint fkSrvNawCompany)
    {
        using EntityHelper entityHelper = EntityHelper.Create();

        EntityProjector<NawCompanyRelatedProjectorModel> projector = EntityProjector<NawCompanyRelatedProjectorModel>.CreateFromModel();
        Query query = new Query()
            .SetTable(SrvNawCompanyFields.Table)
            .AddJoin(SrvNawCompanyFields.Relations.Contact)
            .AddJoin(SrvNawEmailFields.Table, JoinType.Left_outer_join, SrvNawFields.Id == SrvNawEmailFields.FkSrvNaw)
            .AddJoin(SrvNawPhoneFields.Table, JoinType.Left_outer_join, SrvNawFields.Id == SrvNawPhoneFields.FkSrvNaw & SrvNawPhoneFields.DateRemoved == null)
            .AddOrder(SrvNawEmailFields.Email)
            .AddOrder(SrvNawPhoneFields.Phonenumber)
            .AddCondition(SrvNawCompanyFields.Id == fkSrvNawCompany)
            .AddGroupingAndFields(projector);

        return projector.Merge(entityHelper, query).FirstOrDefault();
    }
    /// <summary>
    /// Reuses the contacts overview query, narrowed to one contact and optionally one link. Without
    /// a link id it returns the first of the contact's links, ended ones included.
    /// </summary>
    public NawCompanyRelatedModel CompanyRelationContactDetails(EntityHelper entityHelper, uint fkSrvNawContact, uint? fkSrvNawRelated = null)
    {
        (EntityProjector<NawCompanyRelatedProjectorModel> projector, Query query) = OverviewContactsProjections();
        query = query.AddCondition(SrvNawCompanyFields.FkSrvNaw == fkSrvNawContact);
        if (fkSrvNawRelated.HasValue) query.AddCondition(SrvNawCompanyFields.Id == fkSrvNawRelated);
        return projector.Merge(entityHelper, query).FirstOrDefault();
    }

    /// <summary>
    /// Ends the link rather than deleting it, and returns whether it was saved.
    /// </summary>
    public virtual bool ContactRemove(CmsRequestContext RequestContext, NawCompanyRelatedModel model)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        return UpdateRelationshipInContext(entityHelper, RequestContext, model, (SrvNawCompanyEntity related, SrvNawEntity company, SrvNawEntity contact) =>
        {
            related.DateEnd = DateTime.Now;
            return MsgThreadSrvNawRelatedState.Delete;
        });
    }
    public virtual NawCompanyRelatedModel ContactUpdate(CmsRequestContext RequestContext, NawCompanyRelatedModel model)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        uint? fkSrvNawCompany = null;
        uint? fkSrvNawContact = null;
        // The callback copies the role and preferences from the model onto the link and records
        // which company and contact it belongs to.
        UpdateRelationshipInContext(entityHelper, RequestContext, model, (SrvNawCompanyEntity related, SrvNawEntity company, SrvNawEntity contact) =>
        {
            fkSrvNawCompany = company?.Id;
            fkSrvNawContact = contact?.Id;
            related.Role = model.Role;
            related.FkPreferredEmail = model.FkPreferredEmail;
            related.FkPreferredPhone = model.FkPreferredPhone;
            return MsgThreadSrvNawRelatedState.Update;
        });
        // The returned contact details are the updated link of the contact captured inside the
        // callback. The result is null when the callback did not run.
        return fkSrvNawContact.HasValue ? CompanyRelationContactDetails(entityHelper, fkSrvNawContact.Value, model.FkSrvNawRelated) : null;
    }
    /// <summary>
    /// Shared path for link edits. It throws unless the link exists, its company is an organisation
    /// and its contact exists. The callback changes the link and returns the event state. Only a
    /// changed link is saved, with a start date filled in if missing, and then events go both to
    /// the thread of model.Id, naming the contact, and to the contact's thread, naming the
    /// organisation.
    /// </summary>
    protected virtual bool UpdateRelationshipInContext(EntityHelper entityHelper, CmsRequestContext RequestContext, NawCompanyRelatedModel model, Func<SrvNawCompanyEntity, SrvNawEntity, SrvNawEntity, MsgThreadSrvNawRelatedState> updateRelation)
    {
        // model.Id selects the first thread, so a model without it throws before anything is read.
        if (model?.Id is not { }) throw new ArgumentNullException();
        int changesCounter = 0;
        using (NawMessageThreadContext context = NawMessageThreadService.GetThreadByOriginWithExistingHelper(entityHelper, RequestContext.Account, model.Id))
        {
            context.SetTransaction();
            SrvNawCompanyEntity entity = entityHelper.FetchEntity<SrvNawCompanyEntity>(SrvNawCompanyFields.Id == model.FkSrvNawRelated)
                ?? throw new Exception("Relation not found");
            SrvNawEntity companyEntity = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == entity.FkSrvNawCompany)
                ?? throw new Exception("NAW not found");
            if (companyEntity.Nawtype != SrvNawNawtype.organisation) throw new Exception("NAW is not an organisation");
            using (NawMessageThreadContext relatedThread_1 = NawMessageThreadService.GetThreadByOriginWithExistingHelper(entityHelper, RequestContext.Account, entity.FkSrvNaw))
            {
                SrvNawEntity contactNaw = entityHelper.FetchEntity<SrvNawEntity>(SrvNawFields.Id == entity.FkSrvNaw)
                    ?? throw new Exception("NAW contact not found");
                var state = updateRelation(entity, companyEntity, contactNaw);
                if (entity.IsDirty)
                {
                    if (!entity.DateStart.HasValue) entity.DateStart = DateTime.Now;
                    entity.Save(entityHelper);
                    changesCounter++;

                    AddRelatedEventToContext(context, entity, contactNaw, state);
                    AddRelatedEventToContext(relatedThread_1, entity, companyEntity, state);
                }
            }
            // The transaction set on the outer context is committed after the contact's thread has
            // been disposed.
            context.Commit();
        }
        return changesCounter > 0;
    }
    /// <summary>
    /// Builds one link event whose description names the other side; any state other than Update
    /// and Add is worded as deleted.
    /// </summary>
    protected virtual void AddRelatedEventToContext(NawMessageThreadContext context, SrvNawCompanyEntity relationEntity, SrvNawEntity relatedEntity, MsgThreadSrvNawRelatedState state)
    {
        context.AddEvent(new List<ThreadEventEntity>
        {
            new MsgThreadSrvNawRelatedEntity()
            {
                FkSrvNawRelated = relationEntity.Id,
                FkSrvNawOrganisation = relationEntity.FkSrvNawCompany,
                FkSrvNawContact = relationEntity.FkSrvNaw,
                FkPreferredEmail = relationEntity.FkPreferredEmail,
                FkPreferredPhone = relationEntity.FkPreferredPhone,
                Description = state switch
                {
                    MsgThreadSrvNawRelatedState.Update => "Update relation with " + relatedEntity.Description,
                    MsgThreadSrvNawRelatedState.Add => "Added relation with " + relatedEntity.Description,
                    _ => "Relation with " + relatedEntity.Description + " deleted",
                },
                State = state
            }
        });
    }

    /// <summary>
    /// Rooms of an organisation that are not deleted, ordered by label; for a contact the type
    /// condition gives an empty list.
    /// </summary>
    public List<NawRoomModel> CompanyRoomsOverview(uint fkSrvNaw)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        return CompanyRoomsOverview(entityHelper, fkSrvNaw);
    }
    public List<NawRoomModel> CompanyRoomsOverview(EntityHelper entityHelper, uint fkSrvNaw)
    {
        EntityProjectorMapping<NawRoomModel> mapping = EntityProjectorMapping<NawRoomModel>.CreateFromModel();

        Query query = new Query()
        .SetTable(SrvNawFields.Table)
        .AddJoin(SrvNawFields.Relations.CompanyRoom)
        .AddCondition(SrvNawFields.Id == fkSrvNaw)
        .AddCondition(SrvNawFields.Nawtype == SrvNawNawtype.organisation)
        .AddCondition(SrvNawCompanyRoomFields.DateDeleted == null)
        .AddOrder(SrvNawCompanyRoomFields.Label)
        .AddField(mapping.Fields());

        return entityHelper.FetchProjection(mapping, query);
    }
    public NawRoomModel CompanyRoomDetails(CmsRequestContext requestContext, uint fkSrvNawCompanyRoom)
    {
        using EntityHelper entityHelper = EntityHelper.Create();
        return CompanyRoomDetails(entityHelper, requestContext, fkSrvNawCompanyRoom);
    }
    /// <summary>
    /// There is no DateDeleted filter here, so a deleted room is still returned; a room whose owner
    /// is not an organisation gives null.
    /// </summary>
    public NawRoomModel CompanyRoomDetails(EntityHelper entityHelper, CmsRequestContext requestContext, uint fkSrvNawCompanyRoom)
    {
        EntityProjectorMapping<NawRoomModel> mapping = EntityProjectorMapping<NawRoomModel>.CreateFromModel();

        Query query = new Query()
            .SetTable(SrvNawFields.Table)
            .AddJoin(SrvNawFields.Relations.CompanyRoom)
            .AddCondition(SrvNawCompanyRoomFields.Id == fkSrvNawCompanyRoom)
            .AddCondition(SrvNawFields.Nawtype == SrvNawNawtype.organisation)
            .AddField(mapping.Fields());

        return entityHelper.FetchProjection(mapping, query).FirstOrDefault();
    }
    /// <summary>
    /// A room that is not found is created under model.FkSrvNaw, while an existing room keeps its
    /// owner. It is saved only when the label or capacity changed. The result comes from
    /// CompanyRoomDetails, which is null when the owner is not an organisation.
    /// </summary>
    public NawRoomModel CompanyRoomSave(CmsRequestContext requestContext, NawRoomModel model)
    {
        using EntityHelper entityHelper = EntityHelper.Create();

        SrvNawCompanyRoomEntity entity = entityHelper.FetchEntity<SrvNawCompanyRoomEntity>(SrvNawCompanyRoomFields.Id == model.Id);
        if (entity == null)
        {
            entity = new SrvNawCompanyRoomEntity();
            entity.FkSrvNaw = model.FkSrvNaw;
        }
        entity.Label = model.Label;
        entity.Capacity = model.Capacity;
        if (entity.IsDirty)
        {
            entity.DateModified = DateTime.Now;
            entity.Save(entityHelper);
        }
        return CompanyRoomDetails(entityHelper, requestContext, entity.Id);
    }
    /// <summary>
    /// Marks the room deleted instead of removing the row, which hides it from
    /// CompanyRoomsOverview. Returns true, or throws when the room is not found.
    /// </summary>
    public bool CompanyRoomDelete(CmsRequestContext requestContext, NawRoomModel model)
    {
        using EntityHelper entityHelper = EntityHelper.Create();

        SrvNawCompanyRoomEntity entity = entityHelper.FetchEntity<SrvNawCompanyRoomEntity>(SrvNawCompanyRoomFields.Id == model.Id)
            ?? throw new Exception("Room not found");
        entity.DateDeleted = DateTime.Now;
        if (entity.IsDirty)
        {
            entity.DateModified = DateTime.Now;
            entity.Save(entityHelper);
        }
        return true;
    }

    /// <summary>
    /// Description must stay first: as value 0 it is the default the database overview falls back
    /// to.
    /// </summary>
    public enum NawOverviewSorting
    {
        Description,
        NawType,
        Birthday
    }
}
