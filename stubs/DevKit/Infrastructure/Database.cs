// Stand-in for the DevKit framework: the MongoDB context and aggregate repository.
using System.Collections.Concurrent;
using MongoDB.Driver;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.Services;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Infrastructure.Database;

public class MongoDbSettings
{
    public string ConnectionString { get; set; } = "";
    public string DatabaseName { get; set; } = "";
}

/// <summary>
/// Sets every IMongoCollection property of the derived context to the collection prefix + property name.
/// </summary>
public abstract class MongoDbContext
{
    // One client per connection string: a client keeps its own connection pool.
    private static readonly ConcurrentDictionary<string, MongoClient> Clients = new();

    protected MongoDbContext(MongoDbSettings settings, string collectionPrefix)
    {
        var database = Clients.GetOrAdd(settings.ConnectionString, s => new MongoClient(s))
            .GetDatabase(settings.DatabaseName);
        var getCollection = typeof(IMongoDatabase).GetMethod(nameof(IMongoDatabase.GetCollection))!;

        foreach (var property in GetType().GetProperties())
        {
            var type = property.PropertyType;
            if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(IMongoCollection<>))
                continue;

            property.SetValue(this, getCollection.MakeGenericMethod(type.GetGenericArguments())
                .Invoke(database, [collectionPrefix + property.Name, null]));
        }

        CreateIndexes();
    }

    protected abstract void CreateIndexes();
}

public class MongoDbBaseAggregateRepository<T>(IMongoCollection<T> collection) : IBaseAggregateRepository<T>
    where T : AggregateRoot
{
    public async Task<T> GetByIdAsync(string id) =>
        await collection.Find(Builders<T>.Filter.Eq(x => x.Id, id)).FirstOrDefaultAsync();

    public Task AddAsync(T entity) => collection.InsertOneAsync(entity);

    /// <summary>
    /// Replaces the stored entity where its id and version match, saving it with the next version.
    /// </summary>
    public async Task ConcurrencySafeUpdateAsync(T entity, int version)
    {
        var filter = Builders<T>.Filter.Eq(x => x.Id, entity.Id) & Builders<T>.Filter.Eq(x => x.Version, version);
        entity.Version = version + 1;

        var result = await collection.ReplaceOneAsync(filter, entity);

        if (result.MatchedCount == 0)
        {
            entity.Version = version;
            throw new ApplicationException(nameof(CoreResource.Concurrent_Change), typeof(CoreResource));
        }
    }
}
