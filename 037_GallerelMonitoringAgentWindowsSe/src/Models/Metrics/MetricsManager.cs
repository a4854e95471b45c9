using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Gallerel.MonitoringAgent.WindowsServer.Models.Data;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Metrics
{
    /// <summary>
    /// Holds recent readings per "host:series" key in memory and turns them into chart series;
    /// readings older than four times DefaultWindowMinutes are dropped on each new reading of the
    /// same series.
    /// </summary>
    public class MetricsManager
    {
        private readonly ExtendedServiceSettings _settings;
        private volatile bool _isInitialized = false;
        /// <summary>
        /// One queue per "host:series" key; points are appended in arrival order, so they are only
        /// time-ordered if callers pass non-decreasing timestamps.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentQueue<TimeSeriesPoint>> _timeSeriesHistory;
        private readonly ConcurrentDictionary<string, DateTime> _lastUpdated;
        /// <summary>
        /// Guards adding and snapshotting of history, so a snapshot never sees a queue mid-prune.
        /// </summary>
        private readonly object _historyLock = new object();
        /// <summary>
        /// Used only for the one-time warm start, apart from _historyLock.
        /// </summary>
        private readonly object _collectionLock = new object();

        // Configuration
        public int DefaultWindowMinutes { get; set; } = 15;
        /// <summary>
        /// Upper bound used by DecimateIfNeeded; the output does not run over it (see there).
        /// </summary>
        public int MaxPointsPerDataset { get; set; } = 600; // For downsampling
        public int PollingIntervalSeconds { get; set; } = 10;

        public MetricsManager(ExtendedServiceSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _timeSeriesHistory = new ConcurrentDictionary<string, ConcurrentQueue<TimeSeriesPoint>>();
            _lastUpdated = new ConcurrentDictionary<string, DateTime>();
        }

        // Call this method on first request rather than in constructor
        public void EnsureInitialized()
        {
            // Fast path without the lock; _isInitialized is volatile so the flag set inside the
            // lock is seen by other threads.
            if (_isInitialized)
                return;

            lock (_collectionLock)
            {
                // Checked again under the lock so two first callers cannot both run WarmStart.
                if (_isInitialized)
                    return;

                WarmStart();
                // Set only after WarmStart completes; if WarmStart throws, the next call tries
                // again.
                _isInitialized = true;
            }
        }

        private void WarmStart()
        {
            // Initialize with baseline data for all hosts
            var utcNow = DateTime.UtcNow;
            var hosts = GetActiveHosts();

            // Each configured host gets a zero point for all four chart series, so charts show
            // every host before any reading arrives.
            foreach (var hostName in hosts)
            {
                // Add minimal baseline data for each series type
                var memorySeriesKey = GetSeriesKey(hostName, "Memory");
                var cpuSeriesKey = GetSeriesKey(hostName, "CPU");
                var diskSeriesKey = GetSeriesKey(hostName, "Disk");
                var networkSeriesKey = GetSeriesKey(hostName, "Network");

                // Add zero baseline points to ensure series definitions exist
                AddZeroBaseline(memorySeriesKey, utcNow);
                AddZeroBaseline(cpuSeriesKey, utcNow);
                AddZeroBaseline(diskSeriesKey, utcNow);
                AddZeroBaseline(networkSeriesKey, utcNow);
            }
        }

        /// <summary>
        /// Adds a zero baseline point to a series
        /// </summary>
        private void AddZeroBaseline(string seriesKey, DateTime timestamp)
        {
            // Does not take _historyLock; it is only called from WarmStart under _collectionLock.
            var queue = _timeSeriesHistory.GetOrAdd(seriesKey, _ => new ConcurrentQueue<TimeSeriesPoint>());
            var zeroPoint = new TimeSeriesPoint
            {
                TimestampUtc = timestamp,
                Value = 0,
                Tags = ParseSeriesKey(seriesKey)
            };
            queue.Enqueue(zeroPoint);
            _lastUpdated[seriesKey] = timestamp;
        }

        /// <summary>
        /// Adds a data point to the time series
        /// </summary>
        public void AddDataPoint(string hostName, string seriesName, double value, DateTime? timestamp = null)
        {
            var seriesKey = GetSeriesKey(hostName, seriesName);
            var pointTimestamp = timestamp ?? DateTime.UtcNow;

            // Enqueue and prune happen together so GetSnapshot never reads a queue with stale
            // points still at its head.
            lock (_historyLock)
            {
                // Ensure the queue exists
                var queue = _timeSeriesHistory.GetOrAdd(seriesKey, _ => new ConcurrentQueue<TimeSeriesPoint>());

                // Create new data point
                var newPoint = new TimeSeriesPoint
                {
                    TimestampUtc = pointTimestamp,
                    Value = value,
                    Tags = new Dictionary<string, string>
                    {
                        { "HostName", hostName },
                        { "SeriesName", seriesName }
                    }
                };

                // Add to queue
                queue.Enqueue(newPoint);

                // Update last updated time
                _lastUpdated[seriesKey] = pointTimestamp;

                // Prune old points based on a reasonable maximum time interval (4x window size)
                PruneOldPoints(queue, pointTimestamp);
            }
        }

        /// <summary>
        /// Gets a snapshot powered by in-memory data that can be used for chart rendering
        /// </summary>
        public SystemMetricsSnapshot GetSnapshot(int windowMinutes = 0)
        {
            // Use default window if not specified
            if (windowMinutes <= 0)
                windowMinutes = DefaultWindowMinutes;

            // Points exactly at the cutoff are kept, because the comparison below is ">=".
            var cutoffTime = DateTime.UtcNow.AddMinutes(-windowMinutes);
            var snapshot = new SystemMetricsSnapshot();

            // Get a snapshot of all series and their points within the window
            lock (_historyLock)
            {
                foreach (var kvp in _timeSeriesHistory)
                {
                    var seriesKey = kvp.Key;
                    var queue = kvp.Value;

                    // Convert ConcurrentQueue to list with copies of relevant points
                    var points = queue.ToArray();
                    var filteredPoints = new List<TimeSeriesPoint>();

                    // Filter out points outside the time window
                    foreach (var point in points)
                    {
                        if (point.TimestampUtc >= cutoffTime)
                        {
                            filteredPoints.Add(point);
                        }
                    }

                    // Sort by timestamp (ascending)
                    filteredPoints.Sort((a, b) => a.TimestampUtc.CompareTo(b.TimestampUtc));

                    // Series with no point in the window are dropped, except the four chart
                    // series, which get a single zero point at the current time.
                    if (filteredPoints.Count > 0 || ShouldIncludeEmptySeries(seriesKey))
                    {
                        // If we have no points but should include the series, add a zero value point
                        if (filteredPoints.Count == 0)
                        {
                            var tags = ParseSeriesKey(seriesKey);
                            filteredPoints.Add(new TimeSeriesPoint
                            {
                                TimestampUtc = DateTime.UtcNow,
                                Value = 0,
                                Tags = tags
                            });
                        }
                        
                        // Each snapshot gets its own list, so later decimation cannot change the
                        // stored history.
                        snapshot.Series[seriesKey] = filteredPoints;
                    }
                }
            }

            return snapshot;
        }

        /// <summary>
        /// Converts raw snapshot into dataset ready for rendering on the client side
        /// </summary>
        public List<SystemMetricsDataset> BuildSystemMetricsDatasets(SystemMetricsSnapshot snapshot, DateTime now)
        {
            var datasets = new List<SystemMetricsDataset>();

            // Process each host's data
            foreach (var hostName in GetHostsFromSnapshot(snapshot).OrderBy(h => h))
            {
                // Process memory series
                var memorySeriesKey = GetSeriesKey(hostName, "Memory");
                // Any of the four series missing from the snapshot becomes one zero point at
                // "now", so every host always yields exactly four datasets.
                var memoryPoints = GetOrCreateDefaultSeries(snapshot, memorySeriesKey, hostName, "Memory", now);

                // Process CPU series
                var cpuSeriesKey = GetSeriesKey(hostName, "CPU");
                var cpuPoints = GetOrCreateDefaultSeries(snapshot, cpuSeriesKey, hostName, "CPU", now);

                // Process Disk series
                var diskSeriesKey = GetSeriesKey(hostName, "Disk");
                var diskPoints = GetOrCreateDefaultSeries(snapshot, diskSeriesKey, hostName, "Disk", now);

                // Process Network series
                var networkSeriesKey = GetSeriesKey(hostName, "Network");
                var networkPoints = GetOrCreateDefaultSeries(snapshot, networkSeriesKey, hostName, "Network", now);

                // Decimate points if needed
                memoryPoints = DecimateIfNeeded(memoryPoints);
                cpuPoints = DecimateIfNeeded(cpuPoints);
                diskPoints = DecimateIfNeeded(diskPoints);
                networkPoints = DecimateIfNeeded(networkPoints);

                // Create datasets for the UI
                var memoryValues = new List<double>(memoryPoints.Count);
                for (var i = 0; i < memoryPoints.Count; i++)
                {
                    memoryValues.Add(memoryPoints[i].Value);
                }

                var cpuValues = new List<double>(cpuPoints.Count);
                for (var i = 0; i < cpuPoints.Count; i++)
                {
                    cpuValues.Add(cpuPoints[i].Value);
                }

                var diskValues = new List<double>(diskPoints.Count);
                for (var i = 0; i < diskPoints.Count; i++)
                {
                    diskValues.Add(diskPoints[i].Value);
                }

                var networkValues = new List<double>(networkPoints.Count);
                for (var i = 0; i < networkPoints.Count; i++)
                {
                    networkValues.Add(networkPoints[i].Value);
                }

                // Dataset order per host is always Memory, CPU, Disk, Network; the labels give
                // Network in MB/s and the others in percent.
                datasets.Add(new SystemMetricsDataset
                {
                    Label = $"{hostName} (Memory %)",
                    Data = memoryValues,
                    BackgroundColor = GetStableColor(hostName, "Memory"),
                    BorderColor = GetStableColor(hostName, "Memory"),
                    Host = hostName,
                    SeriesType = "Memory"
                });

                datasets.Add(new SystemMetricsDataset
                {
                    Label = $"{hostName} (CPU %)",
                    Data = cpuValues,
                    BackgroundColor = GetStableColor(hostName, "CPU"),
                    BorderColor = GetStableColor(hostName, "CPU"),
                    Host = hostName,
                    SeriesType = "CPU"
                });

                datasets.Add(new SystemMetricsDataset
                {
                    Label = $"{hostName} (Disk %)",
                    Data = diskValues,
                    BackgroundColor = GetStableColor(hostName, "Disk"),
                    BorderColor = GetStableColor(hostName, "Disk"),
                    Host = hostName,
                    SeriesType = "Disk"
                });

                datasets.Add(new SystemMetricsDataset
                {
                    Label = $"{hostName} (Network MB/s)",
                    Data = networkValues,
                    BackgroundColor = GetStableColor(hostName, "Network"),
                    BorderColor = GetStableColor(hostName, "Network"),
                    Host = hostName,
                    SeriesType = "Network"
                });
            }

            return datasets;
        }

        /// <summary>
        /// Gets or creates a default series with a zero value if it doesn't exist
        /// </summary>
        private List<TimeSeriesPoint> GetOrCreateDefaultSeries(SystemMetricsSnapshot snapshot, string seriesKey,
            string host, string seriesType, DateTime now)
        {
            if (!snapshot.Series.TryGetValue(seriesKey, out var points))
            {
                points = new List<TimeSeriesPoint>();
            }

            if (!points.Any())
            {
                points = new List<TimeSeriesPoint> {
                    new TimeSeriesPoint {
                        TimestampUtc = now,
                        Value = 0,
                        Tags = new Dictionary<string, string> {
                            { "HostName", host },
                            { "SeriesName", seriesType }
                        }
                    }
                };
            }

            return points;
        }

        /// <summary>
        /// Decimates a list of points if it exceeds the maximum allowed
        /// </summary>
        private List<TimeSeriesPoint> DecimateIfNeeded(List<TimeSeriesPoint> points)
        {
            if (points.Count <= MaxPointsPerDataset)
                return points;

            // Simple decimation - take every Nth point
            var decimationFactor = (points.Count + MaxPointsPerDataset - 1) / MaxPointsPerDataset;
            var result = new List<TimeSeriesPoint>(MaxPointsPerDataset);

            // Each output point is the mean of one chunk and takes its timestamp and tags from the
            // chunk's first point; the last chunk may be shorter.
            for (int i = 0; i < points.Count; i += decimationFactor)
            {
                // Average values in the chunk for cleaner visualization
                int endIdx = Math.Min(i + decimationFactor, points.Count);
                if (i < endIdx)
                {
                    double sum = 0;
                    int count = 0;
                    var firstPoint = points[i];

                    for (int j = i; j < endIdx; j++)
                    {
                        sum += points[j].Value;
                        count++;
                    }

                    result.Add(new TimeSeriesPoint
                    {
                        TimestampUtc = firstPoint.TimestampUtc,
                        Value = sum / count,
                        Tags = firstPoint.Tags
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a stable color hex that's consistent between refreshes
        /// </summary>
        private string GetStableColor(string hostName, string seriesName)
        {
            // Use a simple string hash to generate a consistent color
            var hashInput = hostName + ":" + seriesName;
            var hash = StableHash(hashInput);
            
            // Convert hash to HSL (hue, saturation, lightness) for better color distribution
            // Use different hues for each host, keeping saturation and lightness consistent
            var hue = hash % 360; // 0-359 degrees
            
            // Convert HSL to RGB
            return HslToRgb(hue, 60, 50); // 60% saturation, 50% lightness
        }
        
        /// <summary>
        /// Generates a stable hash code for use in color determination
        /// </summary>
        private uint StableHash(string input)
        {
            uint hash = 2166136261;
            const uint prime = 16777619;
            
            foreach (char c in input)
            {
                hash ^= c;
                hash *= prime;
            }
            
            return hash;
        }
        
        /// <summary>
        /// Converts HSL color values to RGB string format
        /// </summary>
        private string HslToRgb(double h, double s, double l)
        {
            // Convert from 0-360 and 0-100 ranges to 0-1
            h = h / 360.0;
            s = s / 100.0;
            l = l / 100.0;
            
            double r, g, b;
            
            if (s == 0)
            {
                r = g = b = l; // achromatic
            }
            else
            {
                Func<double, double, double, double> hue2rgb = (hueP, hueQ, hueT) =>
                {
                    // Brings the hue offset back into 0..1, since h ± 1/3 can fall just outside
                    // that range.
                    if (hueT < 0) hueT += 1;
                    if (hueT > 1) hueT -= 1;
                    if (hueT < 1.0/6) return hueP + (hueQ - hueP) * 6 * hueT;
                    if (hueT < 1.0/2) return hueQ;
                    if (hueT < 2.0/3) return hueP + (hueQ - hueP) * (2.0/3 - hueT) * 6;
                    return hueP;
                };
                
                // With l = 0.5 and s = 0.6 this gives q = 0.8 and p = 0.2, so each channel lies
                // between 51 and 204.
                var q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                var p = 2 * l - q;
                
                r = hue2rgb(p, q, h + 1.0/3);
                g = hue2rgb(p, q, h);
                b = hue2rgb(p, q, h - 1.0/3);
            }
            
            // Convert from 0-1 to 0-255 and round to integers
            var red = (int)Math.Round(r * 255);
            var green = (int)Math.Round(g * 255);
            var blue = (int)Math.Round(b * 255);
            
            return $"rgb({red}, {green}, {blue})";
        }

        /// <summary>
        /// Prunes old points beyond the maximum time window (4x default window)
        /// </summary>
        private void PruneOldPoints(ConcurrentQueue<TimeSeriesPoint> queue, DateTime now)
        {
            var cutoffTime = now.AddMinutes(-DefaultWindowMinutes * 4); // Keep 4x window size of data

            while (queue.TryPeek(out var point))
            {
                if (point.TimestampUtc < cutoffTime)
                {
                    queue.TryDequeue(out _);
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Generates a consistent key for a series based on host and metric name
        /// </summary>
        private string GetSeriesKey(string hostName, string seriesName)
        {
            // The host name and series name are joined with ':', and ParseSeriesKey and
            // GetHostsFromSnapshot split on ':'. A host name that contains ':' would therefore be
            // split in the wrong place.
            return $"{hostName}:{seriesName}";
        }

        // Parse tags from a series key
        private Dictionary<string, string> ParseSeriesKey(string seriesKey)
        {
            // A missing part becomes "Unknown"; any text after a second ':' is ignored.
            var parts = seriesKey.Split(':');
            return new Dictionary<string, string>
            {
                { "HostName", parts.Length > 0 ? parts[0] : "Unknown" },
                { "SeriesName", parts.Length > 1 ? parts[1] : "Unknown" }
            };
        }

        /// <summary>
        /// Gets a set of hostnames from the snapshot
        /// </summary>
        private HashSet<string> GetHostsFromSnapshot(SystemMetricsSnapshot snapshot)
        {
            var hosts = new HashSet<string>();
            foreach (var key in snapshot.Series.Keys)
            {
                var parts = key.Split(':');
                if (parts.Length > 0)
                {
                    hosts.Add(parts[0]);
                }
            }
            return hosts;
        }

        /// <summary>
        /// Determines if we should include a series in the snapshot even without data points
        /// </summary>
        private bool ShouldIncludeEmptySeries(string seriesKey)
        {
            // Always include host memory, CPU, Disk, and Network series so they appear in charts
            return seriesKey.EndsWith(":Memory") || seriesKey.EndsWith(":CPU") ||
                   seriesKey.EndsWith(":Disk") || seriesKey.EndsWith(":Network");
        }

        /// <summary>
        /// Gets the list of active hosts from settings or defaults to localhost
        /// </summary>
        private List<string> GetActiveHosts()
        {
            // Duplicate server names across groups are collapsed. When there are no groups, only
            // "localhost" is warmed.
            if (_settings?.Groups?.Any() == true)
            {
                var hosts = new HashSet<string>();
                foreach (var group in _settings.Groups)
                {
                    foreach (var server in group.Servers)
                    {
                        hosts.Add(server.Name);
                    }
                }
                return new List<string>(hosts);
            }
            return new List<string> { "localhost" };
        }
    }

    // Base data model for a time-series point
    public class TimeSeriesPoint
    {
        public DateTime TimestampUtc { get; set; }
        public double Value { get; set; } = 0;
        public Dictionary<string, string> Tags { get; set; } = new Dictionary<string, string>();
    }

    // Represents a complete snapshot of metrics at a point in time
    public class SystemMetricsSnapshot
    {
        public Dictionary<string, List<TimeSeriesPoint>> Series { get; set; } =
            new Dictionary<string, List<TimeSeriesPoint>>();
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
    }

    // Represents a dataset for rendering a chart
    public class SystemMetricsDataset
    {
        public string Label { get; set; }
        public List<double> Data { get; set; } = new List<double>();
        public string BackgroundColor { get; set; }
        public string BorderColor { get; set; }
        public string Host { get; set; }
        public string SeriesType { get; set; }
    }
}
