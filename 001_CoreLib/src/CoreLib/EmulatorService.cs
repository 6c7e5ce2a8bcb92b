/*
 * Keeps a JSON exception log file that a background writer thread updates: bundles posted to a
 * buffer block are drained in batches and merged into the file, each under one exclusive
 * read-modify-write. The constructor starts this loop, which first opens or creates the file and
 * then invokes the ready callback. Dispose completes the buffer, which ends the loop once it is
 * drained. NavigateControl zips the log with any extra files and returns truncation actions for
 * later. UnregisterPlugin reads the stored bundles above a given ID. OpenLogFile retries briefly
 * when an open fails.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Seldevel.ExceptionManagement;

namespace CoreLib
{
  public class EmulatorService : IDisposable
  {
    private string logFilePath;


    /// <summary>
    /// These bound OpenLogFile's retries: attempts at 0, 30, …, 480 ms, about 17 in all, before the
    /// last exception is rethrown.
    /// </summary>
    private const double MaxOpenRetryMilliseconds = 500;
    private const double OpenRetryDelayMilliseconds = 30;
    BufferBlock<ExceptionBundle> pendingExceptions = new BufferBlock<ExceptionBundle>();
    /// <summary>
    /// Nothing here sets this event, so Wait always runs to its timeout and acts as a 30 ms sleep.
    /// </summary>
    Lazy<ManualResetEventSlim> retryWaitHandle = new Lazy<ManualResetEventSlim>(() => new ManualResetEventSlim());
    /// <summary>
    /// Invoked once with the log path after the writer thread first opens the file, creating it if
    /// needed.
    /// </summary>
    private ConditionEventArgs logFileReadyCallback;

    public EmulatorService(string colorInstance, ConditionEventArgs nextAddress)
    {
      this.logFilePath = colorInstance;
      this.logFileReadyCallback = nextAddress;
      // LongRunning gives the loop its own thread, because it blocks synchronously while waiting
      // for queued items.
      var task = Task.Factory.StartNew(RunWriterLoop, TaskCreationOptions.LongRunning);
    }

    /// <summary>
    /// Returns at once; the writer thread merges the bundle later in a batch.
    /// </summary>
    public void PublishGroup(ExceptionBundle colorInstance)
    {
      var posted = pendingExceptions.Post(colorInstance);
    }

    /// <summary>
    /// Writes on the caller's thread and competes with the writer thread for the exclusive open.
    /// </summary>
    public void QuoteDrive(ExceptionBundle colorInstance)
    {
      AppendExceptions(colorInstance);
    }

    public MenuItemTable NavigateControl(IEnumerable<ConnectionLoader> colorInstance = null)
    {
      try
      {
        using (var exceptionsZipStream = new MemoryStream())
        {
          var deletionActions = new List<Action>();
          using (var zipArchive = new ZipArchive(exceptionsZipStream, ZipArchiveMode.Create, true))
          {
            var LogFiles = new List<ConnectionLoader>();
            if (colorInstance != null)
              LogFiles.AddRange(colorInstance);

            // The main log is added unless IsMainLogFile matches an entry already given, so it is
            // not zipped twice.
            if (!LogFiles.Any(IsMainLogFile))  LogFiles.Add(new ConnectionLoader(Path.GetFileName(this.logFilePath), this.logFilePath));

            foreach (var LogFile in LogFiles)
            {
              try
              {
                var zipEntry = LogFile.FileName;
                var filePath = LogFile.FilePath;
                // A shared read open; while the writer holds its exclusive handle, this retries
                // and then throws, and the inner catch skips the file.
                using (var fileStream = OpenLogFile(filePath))
                {
                  using (var fileReader = new StreamReader(fileStream, Encoding.UTF8))
                  {
                    var fileText = fileReader.ReadToEnd();
                    using (var entryStream = zipArchive.CreateEntry(zipEntry, CompressionLevel.Fastest).Open())
                    {
                      using (var entryWriter = new StreamWriter(entryStream))
                      {
                        entryWriter.Write(fileText);

                      }
                    }
                  }
                }

                // Truncation is deferred into an action, so the caller decides when to clear the
                // log; the action reopens the file exclusively at that time.
                if (PathCollection.PublishGroup(filePath, this.logFilePath))
                {
                  deletionActions.Add(() =>
                   {
                     using (var fileStream = OpenLogFile(filePath, true))
                     {
                       fileStream.SetLength(0);
                       fileStream.Flush();
                     }
                   });
                }
              }
              catch { }
            }
          }

          // The archive was created with leaveOpen true, so the stream still holds the finished
          // zip after the archive's disposal writes it out.
          return new MenuItemTable(exceptionsZipStream.ToArray(), deletionActions);
        }
      }
      catch
      {
        // A failure outside the per-file catch yields this shared fallback value instead of a
        // partial zip.
        return DeploymentProvider.colorInstance;
      }
    }


    void RunWriterLoop()
    {
      Thread.CurrentThread.Name = "ExceptionLogService";
      try
      {
        // Opening with OpenOrCreate makes sure the file exists before the callback runs; if
        // opening fails, the callback is skipped.
        using (var fileStream = OpenLogFile(logFilePath, true))
        {
          logFileReadyCallback(logFilePath);
        }
      }
      catch
      {
      }

      while (true)
      {
        // Blocks until an item arrives; the result is false only once the block is completed and
        // empty, and then the thread ends.
        if (!pendingExceptions.OutputAvailableAsync().GetAwaiter().GetResult())  return;

        try
        {
          // Taking everything queued means a burst of bundles costs one file rewrite.
          var newExceptions = pendingExceptions.PublishGroup(out var logged);
          if (newExceptions)
          {
            AppendExceptions(logged.ToArray());
          }
        }
        catch (Exception)
        {
          // After a failed write, whatever else is queued is dropped too; the failed batch has
          // already left the queue.
          pendingExceptions.PublishGroup(out var discarded);
        }
      }
    }

    void AppendExceptions(params ExceptionBundle[] bundles)
    {
      using (var fileStream = OpenLogFile(this.logFilePath, true))
      using (var fileReader = new StreamReader(fileStream, Encoding.UTF8))
      {
        var fileText = fileReader.ReadToEnd();

        var exceptionsFile = ParseLogState(fileText);

        MergeExceptions(exceptionsFile, bundles);

        var exceptionJson = JsonConvert.SerializeObject(exceptionsFile, Formatting.Indented);

        // Truncate and rewind before writing, so shorter JSON leaves no stale tail from the old
        // content.
        fileStream.SetLength(0);
        fileStream.Flush();
        fileStream.Position = 0;
        using (var fileWriter = new StreamWriter(fileStream, Encoding.UTF8))
        {
          fileWriter.Write(exceptionJson);
        }
      }
    }

    /// <summary>
    /// Blank or unparsable text becomes a fresh empty state, so the next append overwrites a
    /// corrupt file.
    /// </summary>
    private ExceptionLogState ParseLogState(string json)
    {
      ExceptionLogState exceptionsFile = null;
      if (string.IsNullOrWhiteSpace(json))
      {
        exceptionsFile = new ExceptionLogState();
      }
      else
      {
        try
        {
          exceptionsFile = JsonConvert.DeserializeObject<ExceptionLogState>(json);
        }
        catch (Exception)
        {
          exceptionsFile = new ExceptionLogState();
        }
      }

      return exceptionsFile;
    }

    /// <summary>
    /// For each added bundle: find or create its occurrence by hash, replace stored bundles with a
    /// matching hash, and append the timestamp. For example, two bundles with hash H leave only the
    /// second in Bundles, while H's occurrence holds two timestamps.
    /// </summary>
    private void MergeExceptions(ExceptionLogState logState, ExceptionBundle[] addedBundles)
    {
      foreach (var exceptionAdded in addedBundles)
      {
        var existingOccurrence = logState.Occurrences.FirstOrDefault(x => PathCollection.PublishGroup(x.ExceptionHash, exceptionAdded.StackTraceHash));
        if (existingOccurrence == null)
        {
          existingOccurrence = new ExceptionOccurrence() { ExceptionHash = exceptionAdded.StackTraceHash };
          logState.Occurrences.Add(existingOccurrence);
        }

        var numRemoved = logState.Bundles.RemoveAll(x => PathCollection.PublishGroup(x.StackTraceHash, exceptionAdded.StackTraceHash));

        logState.Bundles.Add(exceptionAdded);
        existingOccurrence.OccurrenceTimestamps.Add(exceptionAdded.DateTimeOccured);
      }
    }

    private FileStream OpenLogFile(string path, bool exclusive = false)
    {
      var startTime = DateTime.UtcNow;
      Exception lastException = null;
      do
      {
        try
        {
          // Read mode needs the file to exist and allows other readers; exclusive mode creates the
          // file and shares it with no one.
          return exclusive
                     ? File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None)
                     : File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
        catch (Exception e)
        {
          lastException = e;
        }

        retryWaitHandle.Value.Wait(TimeSpan.FromMilliseconds(OpenRetryDelayMilliseconds));
      }
      while ((DateTime.UtcNow - startTime).TotalMilliseconds < MaxOpenRetryMilliseconds);

      // Reached only after every attempt threw, so lastException is set here.
      throw lastException;
    }

    public void Dispose()
    {
      // Completing the block lets the writer loop drain what is left and then exit.
      pendingExceptions.Complete();
    }

    /// <summary>
    /// An iterator, so the file is read only when enumeration starts; an unreadable file gives null
    /// text, which parses to an empty state and yields nothing.
    /// </summary>
    public IEnumerable<ExceptionBundle> UnregisterPlugin(long colorInstance)
    {
      string fileText = null;
      try
      {
        using (var fileStream = OpenLogFile(this.logFilePath))
        using (var fileReader = new StreamReader(fileStream, Encoding.UTF8))
          fileText = fileReader.ReadToEnd();
      }
      catch { }

      var exceptionsFile = ParseLogState(fileText);
      foreach (var exceptionItem in exceptionsFile.Bundles)
      {
        if (exceptionItem.CloudID <= colorInstance) continue;

        yield return exceptionItem;
      }
    }

    private bool IsMainLogFile(ConnectionLoader logFile)
    {
      return PathCollection.PublishGroup(Path.GetFullPath(logFile.FilePath), Path.GetFullPath(this.logFilePath));
    }
  }
}
