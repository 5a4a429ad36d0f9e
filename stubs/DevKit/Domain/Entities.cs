// Stand-in for the DevKit framework: entities and aggregate roots.
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Domain.Entities;

public abstract class Entity
{
    public string Id { get; private set; } = Guid.NewGuid().ToString();

    public Timestamp CreationTime { get; private set; } = Timestamp.Create(DateTime.UtcNow);
}

public abstract class AggregateRoot : Entity
{
    // Created on first use: the store loads aggregates without running a constructor.
    private List<IDomainEvent>? _domainEvents;
    private List<string>? _changes;

    public int Version { get; internal set; }

    protected void AddDomainEvent(IDomainEvent domainEvent) => (_domainEvents ??= []).Add(domainEvent);

    public IReadOnlyList<IDomainEvent> GetDomainEvents() => _domainEvents ?? [];

    /// <summary>
    /// Records a change and checks the invariants, so a change that breaks them is refused.
    /// </summary>
    protected void TrackChange(string changeName)
    {
        CheckInvariants();
        (_changes ??= []).Add(changeName);
    }

    protected virtual void CheckInvariants()
    {
    }
}
