/*
 * Builds the example's service container. Create first ensures the MySQL database and its tables
 * exist. It then sets two pieces of process-wide static state, the ORM connection string and the
 * encrypted serializer key. Finally it registers as singletons the services that NawRecordHelper
 * and its mutation handler take in their constructors. Create has to run before anything is
 * resolved or saved, because those statics are set inside it. NawRecord adds nothing to NawModel;
 * it and NawRecordHelper only give the generic helper a concrete type.
 */
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using PhoneNumbers;
using QuaraNo.Cms;
using QuaraNo.Cms.Common;
using QuaraNo.Cms.Logging;
using QuaraNo.Cms.Lucene;
using QuaraNo.Cms.Session;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.Cms.Validation;
using QuaraNo.Common.Threading;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Thread;
using QuaraNo.Orm.Entities;

namespace QuaraNo.NawHelper.Example;

/// <summary>The record model of this host.</summary>
public class NawRecord : NawModel
{
}

/// <summary>The host's register of <see cref="NawRecord"/>s.</summary>
public class NawRecordHelper : NawHelper<NawRecord>
{
    public NawRecordHelper(INawMutationHandler<NawRecord> nawMutationHandler, LuceneHelper luceneHelper, PhoneNumberUtilWithCountry phoneNumberUtilWithCountry, NawMessageThreadService nawMessageThreadService, ILock<SrvNawPropertySourceEntity, int> nawPropertySourceLock)
        : base(nawMutationHandler, luceneHelper, phoneNumberUtilWithCountry, nawMessageThreadService, nawPropertySourceLock)
    {
    }
}

/// <summary>The host's part: settings, schema and the services the library needs.</summary>
public static class NawHost
{
    /// <summary>
    /// Fallback connection to a local MySQL server, used by Program when NAW_DB is not set.
    /// </summary>
    public const string DefaultConnection = "Server=127.0.0.1;Port=3306;User ID=naw;Password=naw;Database=naw_example";

    /// <summary>The account that background work and this example run under.</summary>
    public static readonly AccountModel SystemAccount = new() { Id = 1, Name = "System" };

    /// <summary>Prepares the database, and registers everything the library needs.</summary>
    public static ServiceProvider Create(string connectionString, string indexFolder)
    {
        // ApplySchema opens its own connections, so it can run before the ORM is given the
        // connection string on the next line.
        ApplySchema(connectionString);
        EntityHelper.ConnectionString = connectionString;
        // Without NAW_SECRET a fresh random GUID becomes the passphrase, so values encrypted in
        // one run cannot be read back in a later run.
        EncryptedSerializer.SetKey(Environment.GetEnvironmentVariable("NAW_SECRET") ?? Guid.NewGuid().ToString());

        ServiceCollection services = new();
        services.AddLogging();
        services.AddLocalization(options => options.ResourcesPath = "Resources");
        services.AddSingleton<ISessionHelper>(new SessionHelper(SystemAccount));
        services.AddSingleton<ApplicationLogging>();
        services.AddSingleton(new LuceneHelper(indexFolder));
        services.AddSingleton<MutationLoggerHelper>();
        // Program resolves this interface and calls Set on it after saving, so MutationProcessor
        // brings the index up to date.
        services.AddSingleton<IMutationHandlerWaitHandler, MutationProcessor>();
        services.AddSingleton(new PhoneNumberUtilWithCountry(PhoneNumberUtil.GetInstance(), "NL"));
        services.AddSingleton<ILock<SrvNawPropertySourceEntity, int>, KeyedLock<SrvNawPropertySourceEntity, int>>();
        services.AddSingleton<NawMessageThreadService>();
        // The handler is registered once as its concrete type, and the next two registrations
        // forward to it, so all three service types resolve to the same instance.
        services.AddSingleton<NawMutationHandler<NawRecord>>();
        services.AddSingleton<INawMutationHandler<NawRecord>>(sp => sp.GetRequiredService<NawMutationHandler<NawRecord>>());
        services.AddSingleton<IMutationHandlerItem>(sp => sp.GetRequiredService<NawMutationHandler<NawRecord>>());
        services.AddSingleton<NawRecordHelper>();
        // Forwards to the NawRecordHelper singleton, so INawHelper and NawRecordHelper resolve to
        // one instance.
        services.AddSingleton<INawHelper>(sp => sp.GetRequiredService<NawRecordHelper>());
        return services.BuildServiceProvider();
    }

    /// <summary>A request of the system account.</summary>
    public static CmsRequestContext Request(IServiceProvider services) => new(services, SystemAccount);

    /// <summary>Creates the database when it is missing and applies both schema files to it.</summary>
    public static void ApplySchema(string connectionString)
    {
        MySqlConnectionStringBuilder builder = new(connectionString);
        string database = builder.Database;
        // The database is cleared from the builder so the server connection can open even when the
        // target database does not exist yet.
        builder.Database = "";
        using (MySqlConnection server = new(builder.ConnectionString))
        {
            server.Open();
            // IF NOT EXISTS makes repeated runs harmless; the name taken from the connection
            // string is wrapped in backticks.
            new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{database}` CHARACTER SET utf8mb4", server).ExecuteNonQuery();
        }
        using MySqlConnection connection = new(connectionString);
        connection.Open();
        // The scripts run in this order, each sent as one command on the same connection.
        foreach (string name in new[] { "cms.sql", "naw.sql" })
        {
            using StreamReader reader = new(typeof(NawHost).Assembly.GetManifestResourceStream(name));
            new MySqlCommand(reader.ReadToEnd(), connection).ExecuteNonQuery();
        }
    }
}
