/*
 * Reads licenses from the MongoDB licenses collection that the licensing database context
 * supplies, and hands the same collection to the base aggregate repository. Single lookups match
 * on key or subscription identifier and return the first match, or null when none exists. Paged
 * search and counting build their query with one shared filter method, so a search page and its
 * total count cover the same set of licenses. Search and the per-user listing both order results
 * by creation time.
 */
using System.Text.RegularExpressions;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Licensing.Domain;
using MongoDB.Bson;
using MongoDB.Driver;

namespace SeldeLia.DevKit.Licensing.Infrastructure;

internal class LicenseRepository : MongoDbBaseAggregateRepository<License>, ILicenseRepository
{
    private readonly IMongoCollection<License> _licenses;

    public LicenseRepository(LicensingDbContext dbContext) : base(dbContext.Licenses)
    {
        _licenses = dbContext.Licenses;
    }

    public async Task<License> GetByKeyAsync(string licenseKey)
    {
        return await _licenses.Find(l => l.Key == licenseKey).FirstOrDefaultAsync();
    }

    public async Task<IEnumerable<License>> GetListByUserIdAsync(string userId)
    {
        var filter = Builders<License>.Filter.Eq(l => l.UserId, userId);
        // A user's newest licenses come first.
        var sort = Builders<License>.Sort.Descending(l => l.CreationTime.DateTime);

        return await _licenses.Find(filter).Sort(sort).ToListAsync();
    }

    public async Task<License> GetBySubscriptionId(string subscriptionId)
    {
        return await _licenses.Find(l => l.SubscriptionId == subscriptionId).FirstOrDefaultAsync();
    }


    public async Task<IEnumerable<License>> SearchAsync(string userId, string planId, string term,
        int pageNumber, int recordsPerPage, SortOrder sortOrder, DateTime? fromDateTime,
        DateTime? toDateTime)
    {
        FilterDefinition<License> filter = GetFilter(userId, term, planId, fromDateTime, toDateTime);
        SortDefinition<License> sort = sortOrder == SortOrder.Descending ? Builders<License>.Sort.Descending(l => l.CreationTime.DateTime) : Builders<License>.Sort.Ascending(l => l.CreationTime.DateTime);
        return await _licenses.Find(filter)
                                    .Sort(sort)
                                    .Skip(recordsPerPage * (pageNumber - 1))
                                    .Limit(recordsPerPage)
                                    .ToListAsync();
    }

    public async Task<int> CountAsync(string userId, string planId, string term, DateTime? fromDateTime, DateTime? toDateTime)
    {
        FilterDefinition<License> filter = GetFilter(userId, term, planId, fromDateTime, toDateTime);
        long count = await _licenses.CountDocumentsAsync(filter);
        // The driver's long count is narrowed to int here.
        return (int)count;
    }

    /// <summary>
    /// Joins every supplied criterion with AND, and skips blank strings and null dates. The term
    /// and planId parameters come in the opposite order from SearchAsync and CountAsync.
    /// </summary>
    private FilterDefinition<License> GetFilter(string userId, string term, string planId,
        DateTime? fromDateTime, DateTime? toDateTime)
    {
        var filterBuilder = Builders<License>.Filter;
        var factors = new List<FilterDefinition<License>>();

        if (!planId.IsNullOrEmptyOrWhiteSpace())
        {
            factors.Add(filterBuilder.Eq(x => x.PlanId, planId));
        }

        if (!userId.IsNullOrEmptyOrWhiteSpace())
        {
            factors.Add(filterBuilder.Eq(x => x.UserId, userId));
        }

        // The term is escaped so that regex characters match literally. It is then matched
        // case-insensitively as a substring of any of five fields, so "ab.c" matches an email
        // containing "AB.C" but not one containing "abxc".
        if (!term.IsNullOrEmptyOrWhiteSpace())
        {
            factors.Add(filterBuilder.Or(
                filterBuilder.Regex(u => u.Id, new BsonRegularExpression(Regex.Escape(term), "i")),
                filterBuilder.Regex(u => u.Email, new BsonRegularExpression(Regex.Escape(term), "i")),
                filterBuilder.Regex(u => u.UserId, new BsonRegularExpression(Regex.Escape(term), "i")),
                filterBuilder.Regex(u => u.PlanId, new BsonRegularExpression(Regex.Escape(term), "i")),
                filterBuilder.Regex(u => u.SubscriptionId, new BsonRegularExpression(Regex.Escape(term), "i"))
            ));
        }

        // Both date bounds are inclusive and are converted to UTC before being compared with
        // stored creation times.
        if (fromDateTime.HasValue)
        {
            factors.Add(filterBuilder.Gte(t => t.CreationTime.DateTime, fromDateTime.Value.ToUniversalTime()));
        }

        if (toDateTime.HasValue)
        {
            factors.Add(filterBuilder.Lte(t => t.CreationTime.DateTime, toDateTime.Value.ToUniversalTime()));
        }

        // With no criteria, the empty filter matches every license.
        return factors.Count > 0 ? filterBuilder.And(factors) : filterBuilder.Empty;
    }
}
