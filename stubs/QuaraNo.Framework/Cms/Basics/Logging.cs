// Replacement of part of the maker's framework (QuaraNo.Cms.Logging): application log.
using Microsoft.Extensions.Logging;

namespace QuaraNo.Cms.Logging;

/// <summary>Writes keyed messages to the logger and keeps the last ones for the host.</summary>
public class ApplicationLogging
{
    private const int Keep = 100;
    private readonly ILogger<ApplicationLogging> _logger;
    private readonly Queue<string> _entries = new();

    public ApplicationLogging(ILogger<ApplicationLogging> logger)
    {
        _logger = logger;
    }

    /// <summary>The last messages, oldest first, as "key: message".</summary>
    public IReadOnlyList<string> Entries
    {
        get
        {
            lock (_entries)
            {
                return _entries.ToList();
            }
        }
    }

    public void Log(string key, string message)
    {
        _logger.LogInformation("{Key}: {Message}", key, message);
        lock (_entries)
        {
            _entries.Enqueue($"{key}: {message}");
            if (_entries.Count > Keep)
            {
                _entries.Dequeue();
            }
        }
    }
}
