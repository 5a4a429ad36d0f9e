// Stand-in for the DevKit framework: errors raised by use cases.
using SeldeLia.DevKit.Core.Exceptions;

namespace SeldeLia.DevKit.Application.Exceptions;

public class ApplicationException(string key, Type resourceType, IEnumerable<MessagePlaceholder>? placeholders = null)
    : Exception(MessagePlaceholder.FormatMessage(key, resourceType, placeholders));
