// Stand-in for the DevKit framework: domain events, published through MediatR.
using MediatR;

namespace SeldeLia.DevKit.Domain.Events;

public interface IDomainEvent : INotification
{
}
