/*
 * Routes events from the work controller into per-kind queues and runs background threads that
 * drain them. The listener methods only enqueue, and the worker threads do the processing. The
 * upload/download worker keeps the newest event per project user token, updates the matching
 * project's amounts, and adds or removes entries in UploadDownloadAvailable on the main thread.
 * Setup subscribes the listeners and starts five threads. Disposal unsubscribes them and then
 * joins those threads.
 */
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using System.Linq;
using PelmerexProcessor.Transfer.Models;
using PelmerexWorkController.Models;

namespace EvleLia;

public partial class MainPage
{
    /// <summary>
    /// Each pass handles a snapshot of the queue, applies it, then pauses, repeating while
    /// _doProcess is true.
    /// </summary>
    private void ProcessUploadDownloadEvents()
    {
        try
        {
            while (_doProcess)
            {
                List<UploadDownloadEventArgs> eventProcessList = new();
                // Events enqueued after the queue has been emptied wait for the next pass.
                while (_uploadDownloadEventQueue.TryDequeue(out UploadDownloadEventArgs currNotification))
                {
                    if (currNotification != null)
                        eventProcessList.Add(currNotification);
                }

                // GroupBy keeps arrival order inside each group, so LastOrDefault takes the newest
                // event per token. For example, A(up 5), A(up 3), B reduces to A(up 3), B. Fields
                // of the dropped events are lost even when the kept event has no value for them.
                foreach (var currEvent in eventProcessList
                    .GroupBy(e => e.ProjectUserToken)
                    .Select(e => e.LastOrDefault()).ToList())
                {
                    if (currEvent != null)
                    {
                        // A value of -1 marks an amount this event did not report, and an
                        // unreported amount leaves the project's value unchanged.
                        long uploadAmount = -1;
                        if (currEvent.UploadAmount != null)
                            uploadAmount = (long)currEvent.UploadAmount;
                        long downloadAmount = -1;
                        if (currEvent.DownloadAmount != null)
                            downloadAmount = (long)currEvent.DownloadAmount;

                        var currUpdown = UploadDownloadAvailable
                        .FirstOrDefault(updown => updown.ProjectUserToken == currEvent.ProjectUserToken);
                        var currProject = ProjectData.FirstOrDefault(project => project.ProjectUserToken == currEvent.ProjectUserToken);

                        if (currProject != null)
                        {
                            if (uploadAmount != -1)
                                currProject.UploadAmount = uploadAmount;
                            if (downloadAmount != -1)
                                currProject.DownloadAmount = downloadAmount;

                            if (currUpdown == null)
                            {
                                if (uploadAmount <= 0 && downloadAmount <= 0)
                                    continue;

                                // The entry is only created when some reported amount is positive.
                                // This worker blocks until the main thread returns the new entry.
                                currUpdown = MainThread.InvokeOnMainThreadAsync(() => AddUploadDownloadAvailable(currProject)).GetAwaiter().GetResult();
                            }
                            else if (uploadAmount <= 0 && downloadAmount <= 0 && currUpdown.UploadData.TransferAmount == 0 && currUpdown.DownloadData.TransferAmount == 0)
                            {
                                // For example, uploadAmount 0 with DownloadData.Amount 0 removes
                                // the entry. The removal is queued to the main thread without
                                // waiting, and continue skips setting amounts on it.
                                if ((uploadAmount == 0 && currUpdown.DownloadData.Amount == 0) ||
                                    (downloadAmount == 0 && currUpdown.UploadData.Amount == 0 && !currUpdown.CriticalError))
                                {
                                    MainThread.InvokeOnMainThreadAsync(() => UploadDownloadAvailable.Remove(currUpdown));
                                    continue;
                                }
                            }

                            // The null-conditional covers AddUploadDownloadAvailable returning
                            // null.
                            if (uploadAmount >= 0)
                                currUpdown?.SetUploadAmount(uploadAmount);
                            if (downloadAmount >= 0)
                                currUpdown?.SetDownloadAmount(downloadAmount);
                        }
                    }
                }

                // ProcessingSleepSteps is both the step count and the milliseconds per step, so a
                // value of 10 pauses 100 ms. Checking _doProcess between steps ends the loop
                // within one step.
                for (int i = 0; i < ProcessingSleepSteps; i++)
                {
                    Thread.Sleep(ProcessingSleepSteps);
                    if (!_doProcess) break;
                }
            }
        }
        catch { throw; }
    }

    /// <summary>
    /// Without a controller nothing is subscribed and no threads start.
    /// </summary>
    private void SetupWorkControllerEvents()
    {
        try
        {
            if (_workController == null) return;

            _workController.FileWatchEvent += FileWatcherEventListener;
            _workController.RealtimeDataEvent += RealtimeDataEventListener;
            _workController.TransferProcessEvent += TransferEventListener;

            _transferEventProcessThread = new Thread(ProcessTransferEvents);
            _transferEventProcessThread.Start();

            _uploadDownloadEventProcessThread = new Thread(ProcessUploadDownloadEvents);
            _uploadDownloadEventProcessThread.Start();

            _projectUserEventProcessThread = new Thread(ProcessProjectUserEvents);
            _projectUserEventProcessThread.Start();

            _fullCheckEventProcessThread = new Thread(ProcessFullCheckEvents);
            _fullCheckEventProcessThread.Start();

            _realtimeEventProcessThread = new Thread(ProcessRealtimeEvents);
            _realtimeEventProcessThread.Start();
        }
        catch { throw; }
    }

    /// <summary>
    /// Unsubscribing first stops new events from being queued. Each Join blocks until its thread
    /// ends, and the upload/download thread only ends after _doProcess becomes false.
    /// </summary>
    private void DisposeWorkControllerEvents()
    {
        try
        {
            if (_workController == null) return;

            _workController.FileWatchEvent -= FileWatcherEventListener;
            _workController.RealtimeDataEvent -= RealtimeDataEventListener;
            _workController.TransferProcessEvent -= TransferEventListener;

            _transferEventProcessThread?.Join();
            _uploadDownloadEventProcessThread?.Join();
            _projectUserEventProcessThread?.Join();
            _fullCheckEventProcessThread?.Join();
            _realtimeEventProcessThread?.Join();
        }
        catch { throw; }
    }

    /// <summary>
    /// Event types other than the two checked here are ignored. Exceptions, including ones from
    /// logging, are swallowed so they never reach the code raising the event.
    /// </summary>
    private void FileWatcherEventListener(object sender, EventArgs e)
    {
        try
        {
            if (e is UploadDownloadEventArgs uploadDownloadEvent)
            {
                _uploadDownloadEventQueue.Enqueue(uploadDownloadEvent);
            }
            else if (e is FullCheckEventArgs fullCheckEvent)
            {
                _fullCheckEventQueue.Enqueue(fullCheckEvent);
            }
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error handling filewatcher event. " + ex.Message); }
            catch { }
        }
    }

    /// <summary>
    /// Upload/download events from this source share one queue with the file-watcher ones, so both
    /// are coalesced by token together.
    /// </summary>
    private void RealtimeDataEventListener(object sender, EventArgs e)
    {
        try
        {
            if (e is UploadDownloadEventArgs uploadDownloadEvent)
            {
                _uploadDownloadEventQueue.Enqueue(uploadDownloadEvent);
            }
            else if (e is ProjectUserEventArgs projectUserEvent)
            {
                _projectUserEventQueue.Enqueue(projectUserEvent);
            }
            else if (e is RealtimeDataEventArgs realtimeDataEvent)
            {
                _realtimeEventQueue.Enqueue(realtimeDataEvent);
            }
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error handling realtime event. " + ex.Message); }
            catch { }
        }
    }

    /// <summary>
    /// Only FileTransferStatusArgs are queued, and every other event type is dropped.
    /// </summary>
    private void TransferEventListener(object sender, EventArgs e)
    {
        try
        {
            if (e is FileTransferStatusArgs transferEvent)
            {
                _transferEventQueue.Enqueue(transferEvent);
            }
        }
        catch (Exception ex)
        {
            try { _logger?.Log("Error handling transfer event. " + ex.Message); }
            catch { }
        }
    }
}
