// Stand-in for the DevKit framework: requests and the base classes of their handlers.
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Domain.Events;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Application
{
    public abstract class BaseHandler(ILogger logger)
    {
        protected readonly ILogger _logger = logger;

        /// <summary>
        /// Passes when the current user owns the record or is granted the resource; else access is denied.
        /// </summary>
        protected static void EnsureUserHasAccess(string ownerUserId, ICurrentUser currentUser, string resourceName)
        {
            if (currentUser.Id == ownerUserId || currentUser.IsGranted(resourceName))
                return;

            throw new ApplicationException(nameof(CoreResource.Access_Denied), typeof(CoreResource),
                [MessagePlaceholder.CreatePlainText(resourceName)]);
        }
    }
}

namespace SeldeLia.DevKit.Application.Commands
{
    public abstract class BaseCommand : IRequest<CommandResult>
    {
    }

    public abstract class BaseCommandHandler(IRequestDispatcher requestDispatcher, ILogger logger) : BaseHandler(logger)
    {
        protected readonly IRequestDispatcher _requestDispatcher = requestDispatcher;

        protected async Task PublishDomainEventsAsync(IEnumerable<IDomainEvent> domainEvents)
        {
            foreach (var domainEvent in domainEvents)
                await _requestDispatcher.PublishEvent(domainEvent);
        }
    }
}

namespace SeldeLia.DevKit.Application.Queries
{
    public class QueryOptions(bool ignoreAccess = false, bool ignoreQueryFilters = false)
    {
        public bool IgnoreAccess { get; } = ignoreAccess;
        public bool IgnoreQueryFilters { get; } = ignoreQueryFilters;
    }

    public abstract class BaseQuery<T>(QueryOptions? options) : IRequest<T>
    {
        public QueryOptions? Options { get; } = options;
    }

    public abstract class BaseQueryHandler(IMapper mapper, ILogger logger) : BaseHandler(logger)
    {
        protected readonly IMapper _mapper = mapper;
    }
}
