using CsvHelper;
using CsvHelper.Configuration;
using BelsaBex.Collections;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using IxviVelStudio2.Scicharts;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace IxviVelStudio2.Services;

/// <summary>
/// Service which handles the saving of scope data to file
/// </summary>
public class ScopeLoggingService : IScopeLoggingService, IDisposable
{
    /// <summary>
    /// System.Timers.Timer raises Elapsed on thread-pool threads, not on the UI thread.
    /// </summary>
    private readonly Timer _logIntervalTimer = new();
    private readonly Timer _bufferFlushTimer = new();
    private readonly IThreadSafeCircularBuffer<ScopeDataRecord> _records;
    /// <summary>
    /// Held while the writers or the counters are used, since the timers and the buffer's event
    /// come on other threads than Stop.
    /// </summary>
    private readonly object _writeLock = new();
    private CsvWriter? _csvWriteStream;
    private string _filePath = string.Empty;
    private double _interval;
    private bool _isDisposing;
    private int _logIntervalMultiplier;
    private double _numberOfSamples;
    private int _numberOfSamplesInLog;
    private StreamWriter? _writer;
    private IScopeChannel[] _channels;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScopeLoggingService"/> class.
    /// </summary>
    /// <param name="records">The records.</param>
    public ScopeLoggingService(IThreadSafeCircularBuffer<ScopeDataRecord> records)
    {
        _records = records;
        // Every record added to the buffer reaches Records_DataAdded, which writes it only while
        // streaming.
        _records.DataAdded += Records_DataAdded;

        _logIntervalTimer.Elapsed += LogIntervalTimer_Elapsed;

        // Runs once a second for the service's lifetime. Rows sent to the open streaming writer
        // reach disk within about a second.
        _bufferFlushTimer.Interval = 1000;
        _bufferFlushTimer.Elapsed += BufferFlushTimer_Elapsed;
        _bufferFlushTimer.Start();
    }

    private void BufferFlushTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        lock (_writeLock)
            _writer?.Flush();
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    public LoggingState State { get; private set; }

    /// <summary>
    /// Starts logging data to file
    /// </summary>
    /// <param name="filePath">Path of file to save data to</param>
    /// <param name="channels">Channels that will be saved</param>
    /// <param name="interval">Interval of logging to file</param>
    /// <param name="numberOfSamples">Number of samples to save before file closes</param>
    public void StartLogging(string filePath, IEnumerable<IScopeChannel> channels, double interval, double numberOfSamples)
    {
        // Validates the arguments, closes any previous session and writes the header before the
        // first timer tick can append rows.
        InitialiseLogging(filePath, channels, interval, numberOfSamples);
        _logIntervalTimer.Start();
        State = LoggingState.Logging;
    }

    /// <summary>
    /// Starts the streaming.
    /// </summary>
    /// <param name="filePath">The file path.</param>
    /// <param name="channels">The channels.</param>
    /// <param name="numberOfSamples">The number of samples.</param>
    public void StartStreaming(string filePath, IEnumerable<IScopeChannel> channels, double numberOfSamples)
    {
        // In streaming mode, 1000 only satisfies validation. The interval timer is never started,
        // so rows come from DataAdded and carry the record's own time.
        InitialiseLogging(filePath, channels, 1000, numberOfSamples);
        lock (_writeLock)
        {
            State = LoggingState.Streaming;

            // Opened in append mode so rows follow the header that InitialiseLogging wrote. That is
            // also why HasHeaderRecord is false here.
            _writer = new StreamWriter(filePath, true);
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                NewLine = Environment.NewLine,
                HasHeaderRecord = false
            };
            _csvWriteStream = new CsvWriter(_writer, csvConfig, false);
        }
    }

    /// <summary>
    /// Stops all logging
    /// </summary>
    public void Stop()
    {
        // Stopping the timer first means no new tick starts while the writers are being closed.
        _logIntervalTimer.Stop();
        lock (_writeLock)
        {
            State = LoggingState.Idle;

            // The CsvWriter is disposed before the StreamWriter so its pending fields are written into
            // the stream first.
            _csvWriteStream?.Dispose();
            _csvWriteStream = null;

            _writer?.Close();
            _writer?.Dispose();
            _writer = null;
        }
    }

    /// <summary>
    /// Disposes the specified disposing.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls do nothing.
        if (_isDisposing)
            return;

        _isDisposing = true;

        // The buffer is supplied from outside. Removing the handler stops it from calling into
        // this service after disposal.
        _records.DataAdded -= Records_DataAdded;

        _logIntervalTimer.Elapsed -= LogIntervalTimer_Elapsed;
        _logIntervalTimer.Stop();
        _logIntervalTimer.Dispose();

        lock (_writeLock)
        {
            _csvWriteStream?.Dispose();
            _csvWriteStream = null;
        }

        _bufferFlushTimer.Elapsed -= BufferFlushTimer_Elapsed;
        _bufferFlushTimer.Stop();
        _bufferFlushTimer.Dispose();

        lock (_writeLock)
        {
            _writer?.Close();
            _writer?.Dispose();
            _writer = null;
        }
    }

    private void Records_DataAdded(object? sender, ScopeDataRecord e)
    {
        // An interval log takes its rows from the timer, and nothing is written once stopped.
        lock (_writeLock)
            if (State == LoggingState.Streaming)
                AppendDataToLog(_filePath, e);
    }

    private void LogIntervalTimer_Elapsed(object? sender, ElapsedEventArgs e)
    {
        // In interval mode, the time column is interval times the rows written so far, not the
        // record time. With 100 ms the rows read 0, 100, 200. Each row holds the newest record in
        // the buffer.
        // A tick already under way when Stop runs writes nothing.
        lock (_writeLock)
            if (State == LoggingState.Logging)
                AppendDataToLog(_filePath, _interval * _logIntervalMultiplier, _records.Last().Values);
    }

    private void InitialiseLogging(string filePath, IEnumerable<IScopeChannel> channels, double interval, double numberOfSamples)
    {
        if (string.IsNullOrWhiteSpace(filePath))
            throw new ArgumentNullException(nameof(filePath));

        if (channels == null)
            throw new ArgumentNullException(nameof(channels));

        // Interval is in milliseconds. Values below 1 are rejected before they reach the timer.
        if (interval < 1)
            throw new ArgumentException(nameof(interval));

        if (numberOfSamples <= 0)
            throw new ArgumentOutOfRangeException(nameof(numberOfSamples));

        // Snapshot of the channels used for scaling. Value i of each record is scaled by channel
        // i, so a record must not have more values than there are channels.
        _channels = channels.ToArray();

        // Reset incase already in progress
        Stop();

        // Counters restart, so the new session begins at time 0 with no samples counted.
        _filePath = filePath;
        _logIntervalTimer.Interval = interval;
        _interval = interval;
        _numberOfSamples = numberOfSamples;
        _numberOfSamplesInLog = 0;
        _logIntervalMultiplier = 0;

        // append is true, so an existing file is kept and the header is added after its current
        // content.
        InitialiseFile(filePath, channels, true);
    }

    private void InitialiseFile(string filePath, IEnumerable<IScopeChannel> channels, bool append)
    {
        // This opens the file only to write the header and closes it again. Rows reopen it later.
        using (var writer = new StreamWriter(filePath, append))
        {
            var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                NewLine = Environment.NewLine,
                HasHeaderRecord = true
            };
            using (var csvWriteStream = new CsvWriter(writer, csvConfig, leaveOpen: false))
            {
                ScichartsManager.WriteChannelHeadersToCSV(channels, csvWriteStream);
            }
        }
    }

    private void AppendDataToLog(string filePath, ScopeDataRecord record)
    {
        AppendDataToLog(filePath, record.Time.TotalMilliseconds, record.Values);
    }

    private void AppendDataToLog(string filePath, double totalMs, IEnumerable<double> data)
    {
        // Rows are written while the count is at most numberOfSamples. With 100, counts 0 through
        // 100 pass. After that rows are dropped, but the file is not closed.
        if (_numberOfSamplesInLog > _numberOfSamples)
            return;

        // If the file was removed after the header was written, rows are dropped. The append
        // writer below would otherwise create a file without a header.
        if (!File.Exists(_filePath))
            return;

        var values = data.ToArray();

        // With no open writer (interval mode), each row opens, appends to and closes the file.
        // Streaming reuses the open writer instead.
        if (_csvWriteStream == null)
        {
            using (var writer = new StreamWriter(filePath, true))
            {
                var csvConfig = new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    NewLine = Environment.NewLine,
                    HasHeaderRecord = false
                };
                using (var csvWriteStream = new CsvWriter(writer, csvConfig, leaveOpen: false))
                {
                    csvWriteStream.WriteField(totalMs);
                    for (var i = 0; i < values.Length; i++)
                    {
                        // Converts the raw value to the channel's true value before writing.
                        var scaled = _channels[i].GetTrueValue(values[i]);
                        csvWriteStream.WriteField(scaled);
                    }

                    csvWriteStream.NextRecord();
                }
            }
                            
        }
        else
        {
            _csvWriteStream.WriteField(totalMs);
            for (var i = 0; i < values.Length; i++)
            {
                var scaled = _channels[i].GetTrueValue(values[i]);
                _csvWriteStream.WriteField(scaled);
            }

            _csvWriteStream.NextRecord();
        }

        // Both counters advance once per written row. The multiplier drives the interval
        // timestamps, and the sample count drives the cap.
        _logIntervalMultiplier++;
        _numberOfSamplesInLog++;
    }
}
