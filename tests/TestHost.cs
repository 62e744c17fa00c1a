/*
 * Builds one shared host for all tests: the test database is dropped and the library is wired up
 * anew with a fresh index folder. Every test reads the same static Services, so parallel runs are
 * turned off. The helpers resolve the record helper and request context, trigger mutation
 * processing, make unique names and save contacts and organisations.
 */
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using QuaraNo.Cms;
using QuaraNo.Cms.TrackMutations;
using QuaraNo.NawHelper.Entities;
using QuaraNo.NawHelper.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaraNo.NawHelper.Tests;

/// <summary>The library as the example wires it, on a new test database and a new index folder.</summary>
public static class TestHost
{
    /// <summary>
    /// Set once by the static constructor and shared by every test.
    /// </summary>
    public static readonly ServiceProvider Services;
    /// <summary>
    /// A new GUID per run, so the index never reuses files from an earlier run.
    /// </summary>
    public static readonly string IndexFolder = Path.Combine(Path.GetTempPath(), "naw-test-" + Guid.NewGuid().ToString("N"));

    static TestHost()
    {
        // NAW_TEST_DB overrides the local default connection.
        string connectionString = Environment.GetEnvironmentVariable("NAW_TEST_DB") ?? "Server=127.0.0.1;Port=3306;User ID=naw;Password=naw;Database=naw_test";
        MySqlConnectionStringBuilder builder = new(connectionString);
        string database = builder.Database;
        // The database name is cleared so that the connection opens on the server alone, without
        // selecting the database it is about to drop.
        builder.Database = "";
        using (MySqlConnection server = new(builder.ConnectionString))
        {
            server.Open();
            new MySqlCommand($"DROP DATABASE IF EXISTS `{database}`", server).ExecuteNonQuery();
        }
        // Created after the drop, so the host starts on an empty database.
        Services = NawHost.Create(connectionString, IndexFolder);
    }

    public static INawHelper Naw => Services.GetRequiredService<INawHelper>();
    public static CmsRequestContext Request => NawHost.Request(Services);

    /// <summary>Runs the host's mutation processor.</summary>
    public static void ProcessMutations() => Services.GetRequiredService<IMutationHandlerWaitHandler>().Set();

    /// <summary>A name no other test uses.</summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    public static NawRecord Contact(string surname, string initials = "J.", string firstNames = null) => new()
    {
        Nawtype = SrvNawNawtype.contact,
        Surname = surname,
        Initials = initials,
        FirstNames = firstNames,
    };

    public static NawRecord Organisation(string name) => new() { Nawtype = SrvNawNawtype.organisation, Name = name };

    /// <summary>
    /// Uses the overload without an entity helper or source and casts the result back to NawRecord.
    /// </summary>
    public static NawRecord Save(NawRecord model) => (NawRecord)Naw.Save(Request, model);
}
