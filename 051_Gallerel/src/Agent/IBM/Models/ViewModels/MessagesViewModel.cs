/*
 * Shapes a queue's message listing for display. Each row turns persistence, status and raw message
 * ID bytes into labels, icon classes and printable ID text. The list model adds queue details,
 * limits, sort order and paging values.
 */
using Gallerel.Libraries.Agent.Dtos.Monitoring;

using static Gallerel.Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto;

namespace Gallerel.Agent.IBM.Models.ViewModels;

#pragma warning disable CA1819 // Properties should not return arrays

public class ListMessagesRowViewModel
{
    private const int MQPER_NOT_PERSISTENT = 0;
    private const int MQPER_PERSISTENT = 1;

    //Data
    internal byte[] MessageId { get; set; }
    public ResourceStatusCodeDto StatusCode { get; set; }
    public string Time { get; set; }
    public DateTime DateTime { get; set; }
    public string UTCOffSet { get; set; }
    public string Overtime { get; set; }
    public string Size { get; set; }
    public string LogText { get; set; }

    /// <summary>
    /// Only persistence values 0 and 1 get an icon; any other value gives an empty class string.
    /// </summary>
    public string PersistenceIcon => (Persistence) switch
    {
        (0) => "fa-times-circle text-info",
        (1) => "fa-bookmark text-info",
        ( _) => string.Empty
    };

    public int Persistence { get; internal set; }

    /// <summary>
    /// Every status other than Warning, Error and Unavailable shows the within-thresholds text.
    /// </summary>
    public string State => (StatusCode) switch
    {
        (Warning) => "Warning",
        (Error) => "Error",
        (Unavailable) => "Unavailable",
        ( _) => "Message is within user defined thresholds"
    };

    /// <summary>
    /// Unlike the icon, an unknown persistence value is shown with its number.
    /// </summary>
    public string PersistenceState => (Persistence) switch
    {
        (0) => "Message do not persist",
        (1) => "Message persists",
        ( _) => $"Message has MQ Persistence value = '{Persistence}'",
    };

    /// <summary>
    /// Gives the hex of every byte with the dashes removed, so bytes 41 4D 51 become "414D51".
    /// </summary>
    public string? MessageIdInBytes => (MessageId) != null ? BitConverter.ToString(MessageId).Replace("-", "") : null;

    public string? MessageIdHtmlSafe
    {
        get
        {
            if (MessageId is null)
            {
                return null;
            }

            // The bytes are decoded as UTF-8, and characters are copied while they are letters,
            // digits or whitespace.
            string? messageId = System.Text.Encoding.UTF8.GetString(MessageId);
            string safeMessageId = string.Empty;

            for (int i = 0; i < messageId.Length; i++)
            {
                if (char.IsLetterOrDigit(messageId[i]) || char.IsWhiteSpace(messageId[i]))
                {
                    safeMessageId += messageId[i];
                }
                else
                {
                    // At the first other character, the rest is appended as dashed hex starting
                    // from the byte that character i was decoded from, and the loop ends. Bytes 41 42 00 FF give "AB00-FF".
                    safeMessageId += BitConverter.ToString(MessageId.Skip(System.Text.Encoding.UTF8.GetByteCount(messageId.Substring(0, i))).ToArray());
                    break;
                }
            }

            return safeMessageId;
        }
    }

    /// <summary>
    /// Uses the same status cases as State, and any other status shows the success icon.
    /// </summary>
    public string Icon => (StatusCode) switch
    {
        (Warning) => "fa-exclamation-triangle text-warning",
        (Error) => "fa-times-circle text-danger",
        (Unavailable) => "fa-times-circle",
        ( _) => "fa-check text-success",
    };

    public string User { get; internal set; }

    public string Format { get; internal set; }

    public string PutApplicationName { get; internal set; }
}

public class ListMessagesViewModel
{
    /// <summary>
    /// Messages starts as an empty list, so views can iterate it before any rows are added.
    /// </summary>
    public ListMessagesViewModel()
    {
        Messages = new List<ListMessagesRowViewModel>();
    }

    public bool GetInhibited { get; set; }

    //Data
    public string Name { get; set; }
    public string CategoryName { get; set; }
    public string Tab { get; set; }
    public List<ListMessagesRowViewModel> Messages { get; set; }

    public Order Sort { get; set; }

    /// <summary>
    /// Any sort other than ASC shows the descending icon.
    /// </summary>
    public string OrderIcon =>
        (Sort == Order.ASC) ? "fa-sort-up" : "fa-sort-down";

    public int WarningLimit { get; set; }
    public int ErrorLimit { get; set; }

    public string WarningTimeSpan { get; set; }
    public string ErrorTimeSpan { get; set; }
    public string ApplicationName { get; set; }

    //Data from QueueManager
    public string Server { get; internal set; }

    public string Description { get; internal set; }
    public string Manager { get; internal set; }

    //Paging
    public int CurrentPage { get; set; }

    public int TotalPages { get; set; }
    public int PageSize { get; set; }
    public int TotalItems { get; set; }
}

#pragma warning restore CA1819 // Properties should not return arrays
