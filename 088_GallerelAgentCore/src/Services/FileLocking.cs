namespace Gallerel.Agent.Core.Services;

/// <summary>
/// Enables writing, reading a Config file with "mutex" to ensure no deadlocks of the file are present. 
/// </summary>
public static class FileLocking
{
    /// <summary>
    /// A separate mutex from the settings service, so these two writers do not exclude each other.
    /// </summary>
    private static Mutex mutex = new(false, Guid.NewGuid().ToString());

    public async static Task WriteToFileAsync(string filePath, string text)
    {
        var hasMutex = false;
        try
        {
            hasMutex = mutex.WaitOne();
            if (hasMutex)
            {
                // Overwrites the file, and WriteLine adds a trailing newline after the text.
                using var writer = new StreamWriter(filePath, false);
                writer.WriteLine(text);
            }
        }
        finally
        {
            if (hasMutex)
            {
                mutex.ReleaseMutex();
            }
        }
    }
}
