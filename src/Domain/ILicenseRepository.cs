/*
 * Adds license-specific queries to the base aggregate repository: listing by user, paged search, a
 * matching count, and single lookups by license key or subscription id.
 */
using SeldeLia.DevKit.Domain.Services;
using System.Collections.Generic;
using SeldeLia.DevKit.Core.Helpers;
using System;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Licensing.Domain;

public interface ILicenseRepository : IBaseAggregateRepository<License>
{
    public Task<IEnumerable<License>> GetListByUserIdAsync(string userId);
    /// <summary>
    /// SearchAsync and CountAsync take the same user, plan, term and date filters, so one filter
    /// set gives both a page and its total.
    /// </summary>
    public Task<IEnumerable<License>> SearchAsync(
           string userId,
           string planId,
           string term,
           int pageNumber,
           int recordsPerPage,
           SortOrder sortOrder,
           DateTime? fromDateTime,
           DateTime? toDateTime);
    public Task<int> CountAsync(string userId, string planId, string term, DateTime? fromDateTime, DateTime? toDateTime);
    public Task<License> GetByKeyAsync(string licenseKey);
    public Task<License> GetBySubscriptionId(string subscriptionId);
}
