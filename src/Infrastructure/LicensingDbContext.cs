/*
 * Supplies the licenses collection to the repositories and defines its indexes. These are
 * ascending single-field indexes on email, subscription identifier, plan identifier and user
 * identifier, the fields that the repository's queries filter on.
 */
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Licensing.Domain;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Licensing.Infrastructure;
internal class LicensingDbContext : MongoDbContext
{
    public LicensingDbContext(MongoDbSettings mongoDbSettings) : base(mongoDbSettings, "CB_")
    {
    }

    public IMongoCollection<License> Licenses { get; private set; }

    /// <summary>
    /// Each named index is created with its own CreateOne call on the Licenses collection. That
    /// collection must already be set when this runs, since the method dereferences it.
    /// </summary>
    protected override void CreateIndexes()
    {
        //Index for Email
        var emailIndex = new CreateIndexModel<License>(
                                Builders<License>.IndexKeys.Ascending(x => x.Email),
                                new CreateIndexOptions { Name = "Email", Unique = false }
                                );

        Licenses.Indexes.CreateOne(emailIndex);

        //Index for SubscriptionId
        var subscriptionIdIndex = new CreateIndexModel<License>(
                                Builders<License>.IndexKeys.Ascending(x => x.SubscriptionId),
                                new CreateIndexOptions { Name = "SubscriptionId", Unique = true }
                                );

        // Subscription identifiers are unique, so GetBySubscriptionId can match at most one
        // license, and the database rejects an insert that repeats an existing subscription
        // identifier.
        Licenses.Indexes.CreateOne(subscriptionIdIndex);

        //Index for PlanId
        var planIdIndex = new CreateIndexModel<License>(
                                Builders<License>.IndexKeys.Ascending(x => x.PlanId),
                                new CreateIndexOptions { Name = "PlanId", Unique = false }
                                );

        Licenses.Indexes.CreateOne(planIdIndex);

        //UserId
        var userIdIndex = new CreateIndexModel<License>(
                                Builders<License>.IndexKeys.Ascending(x => x.UserId),
                                new CreateIndexOptions { Name = "UserId", Unique = false }
                                );

        Licenses.Indexes.CreateOne(userIdIndex);
    }
}
