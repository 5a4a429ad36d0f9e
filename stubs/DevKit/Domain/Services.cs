// Stand-in for the DevKit framework: the aggregate repository contract.
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Domain.Services;

public interface IBaseAggregateRepository<T> where T : AggregateRoot
{
    Task<T> GetByIdAsync(string id);

    Task AddAsync(T entity);

    /// <summary>
    /// Saves the entity only while the stored one still has <paramref name="version"/>.
    /// </summary>
    Task ConcurrencySafeUpdateAsync(T entity, int version);
}
