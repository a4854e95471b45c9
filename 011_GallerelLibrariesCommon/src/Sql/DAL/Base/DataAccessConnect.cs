namespace Gallerel.Libraries.Common.Sql.DAL.Base;

/// <summary>
/// Data access that tests its connection when it is made and keeps the message of a failed test.
/// </summary>
public abstract class DataAccessConnect : DataAccess
{
    private readonly List<(DateTime time, string message)> _messages = [];

    protected DataAccessConnect(string connectionString) : base(connectionString)
    {
        try
        {
            using var connection = GetSqlConnection();
            CanConnect = true;
        }
        catch (Exception ex)
        {
            _messages.Add((DateTime.UtcNow, ex.Message));
        }
    }

    /// <summary>
    /// Whether the test connection made by the constructor opened.
    /// </summary>
    public bool CanConnect { get; }

    /// <summary>
    /// Opens a connection now; a failure is kept with the other messages.
    /// </summary>
    public bool TestConnection()
    {
        try
        {
            using var connection = GetSqlConnection();
            return true;
        }
        catch (Exception ex)
        {
            _messages.Add((DateTime.UtcNow, ex.Message));
            return false;
        }
    }

    public List<(DateTime time, string message)> LogGetMessages() => [.. _messages];

    /// <summary>
    /// The kept messages, which are then forgotten.
    /// </summary>
    public List<(DateTime time, string message)> LogDequeMessages()
    {
        var messages = LogGetMessages();
        _messages.Clear();
        return messages;
    }
}
