
namespace Gallerel.Agent.NonEvents.Services;

/// <summary>
/// Explains why a Log View API request could not be sent - carries the
/// <see cref="FlowSearchFailureReason"/>.
/// </summary>
public sealed class FlowSearchRequestException : Exception
{
   /// <summary>
   /// The reason is kept separately from the message so that callers can branch on why the request
   /// was not sent.
   /// </summary>
   public FlowSearchRequestException(FlowSearchFailureReason reason, string message, Exception? innerException = null)
      : base(message, innerException)
   {
      Reason = reason;
   }

   public FlowSearchFailureReason Reason { get; }
}
