namespace Gallerel.Agent.IBM.Services.Utilities;

public static class MQPcfHelper
{
    /// <summary>
    /// Safely gets a string parameter from PCF response, returns null if parameter doesn't exist
    /// </summary>
    public static string? SafeGetString(global::IBM.WMQ.PCF.PCFMessage response, int parameter)
    {
        try
        {
            // Trim removes the padding MQ puts on fixed-length string fields, so callers compare
            // plain names.
            return response.GetStringParameterValue(parameter)?.Trim();
        }
        catch
        {
            return null; // Parameter doesn't exist in the response
        }
    }

    /// <summary>
    /// Safely gets an int parameter from PCF response, returns 0 if parameter doesn't exist
    /// </summary>
    public static int SafeGetInt(global::IBM.WMQ.PCF.PCFMessage response, int parameter)
    {
        try
        {
            // A missing parameter gives 0, the same as a real 0; use SafeGetNullableInt when the
            // two cases must be told apart.
            return response.GetIntParameterValue(parameter);
        }
        catch
        {
            return 0; // Parameter doesn't exist in the response
        }
    }

    /// <summary>
    /// Safely gets a nullable int parameter from PCF response, returns null if parameter doesn't exist
    /// </summary>
    public static int? SafeGetNullableInt(global::IBM.WMQ.PCF.PCFMessage response, int parameter)
    {
        try
        {
            return response.GetIntParameterValue(parameter);
        }
        catch
        {
            return null; // Parameter doesn't exist in the response
        }
    }

    /// <summary>
    /// Gets queue type as string
    /// </summary>
    public static string GetQueueTypeName(int queueType)
    {
        // Values follow the MQ queue type constants; anything else, such as a new type, is shown
        // with its number, for example UNKNOWN(7).
        return queueType switch
        {
            1 => "LOCAL",
            3 => "ALIAS",
            6 => "REMOTE",
            5 => "CLUSTER",
            2 => "MODEL",
            _ => $"UNKNOWN({queueType})"
        };
    }

    /// <summary>
    /// Sets the PCFMessageAgent response wait interval to a value in seconds
    /// </summary>
    /// <param name="agent">The PCFMessageAgent instance</param>
    /// <param name="seconds">Seconds to wait for response (1-1800)</param>
    /// <exception cref="ArgumentNullException">Thrown when agent is null</exception>
    public static void SetWaitIntervalSeconds(global::IBM.WMQ.PCF.PCFMessageAgent agent, int seconds)
    {
        if (agent == null)
            throw new ArgumentNullException(nameof(agent));

        // Out-of-range input is clamped instead of rejected, for example 0 becomes 1 second and
        // 3600 becomes 1800 (1,800,000 ms).
        var secondsClamped = Math.Clamp(seconds, 1, 1800);
        var milliseconds = secondsClamped * 1000;

        // IBM.WMQ.PCF.PCFMessageAgent exposes SetWaitInterval(int milliseconds)
        ((global::IBM.WMQ.PCF.PCFAgent)agent).SetWaitInterval(milliseconds);
    }
}
