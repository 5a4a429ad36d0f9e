// Stand-in for the DevKit framework: the domain's rule violations.
using SeldeLia.DevKit.Core.Exceptions;

namespace SeldeLia.DevKit.Domain.Exceptions;

public class DomainException(string key, Type resourceType, IEnumerable<MessagePlaceholder>? placeholders)
    : Exception(MessagePlaceholder.FormatMessage(key, resourceType, placeholders));
