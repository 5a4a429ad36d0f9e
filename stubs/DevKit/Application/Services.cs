// Stand-in for the DevKit framework: the request dispatcher, the current user and signing.
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text;
using MediatR;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Application.Queries;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Domain.Exceptions;
using ApplicationException = SeldeLia.DevKit.Application.Exceptions.ApplicationException;

namespace SeldeLia.DevKit.Application.Services;

public interface IRequestDispatcher
{
    Task<Result<CommandResult>> SendCommand(BaseCommand command);

    Task<Result<T>> SendQuery<T>(BaseQuery<T> query);

    Task PublishEvent(IDomainEvent domainEvent);
}

/// <summary>
/// Validates a request's annotations, sends it to its handler and turns its errors into a failed Result.
/// </summary>
public class RequestDispatcher(IMediator mediator, ILogger<RequestDispatcher> logger) : IRequestDispatcher
{
    public Task<Result<CommandResult>> SendCommand(BaseCommand command) => Send(command);

    public Task<Result<T>> SendQuery<T>(BaseQuery<T> query) => Send(query);

    public Task PublishEvent(IDomainEvent domainEvent) => mediator.Publish((object)domainEvent);

    private async Task<Result<T>> Send<T>(IRequest<T> request)
    {
        var requestName = request.GetType().Name;
        var validationResults = new List<ValidationResult>();

        if (!Validator.TryValidateObject(request, new ValidationContext(request), validationResults, true))
        {
            var messages = validationResults.Select(r => r.ErrorMessage ?? "").ToList();
            logger.LogWarning("{Request} is not valid: {Errors}", requestName, string.Join(" ", messages));
            return Result.Failure<T>(messages);
        }

        try
        {
            return Result.Success(await mediator.Send(request));
        }
        catch (Exception exception) when (exception is DomainException or ApplicationException)
        {
            logger.LogWarning("{Request} failed: {Error}", requestName, exception.Message);
            return Result.Failure<T>([exception.Message]);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "{Request} failed", requestName);
            return Result.Failure<T>([CoreResource.Unknown_Exception_Error]);
        }
    }
}

public abstract class ApplicationService(IRequestDispatcher requestDispatcher)
{
    protected readonly IRequestDispatcher _requestDispatcher = requestDispatcher;
}

public interface ICurrentUser
{
    string Id { get; }

    bool IsGranted(string resourceName);
}

public interface IEncryptionService
{
    string Sign(string text);
}

/// <summary>
/// Signs with RSA over SHA-256 (PKCS#1 v1.5), using the key that the host registers; the signature is base64.
/// </summary>
public class EncryptionService(RSA rsa) : IEncryptionService
{
    public string Sign(string text) =>
        Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
}
