/*
 * Each test gets a fresh TestFiles folder and a scheduler stored in it. It queues generated WAVs
 * through Add and awaits StartProcessingAsync with a one-minute cap. It then checks task states,
 * the output files, and that the temp folder is left empty. Handlers on OnStatusChanged record
 * state sequences, or set a ManualResetEventSlim so a test can wait for a chosen state before
 * stopping. The stop and failure tests set MaxTasksAtOnce to 1 so their later tasks wait their
 * turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;

namespace BS2BFrontendCore.Tests
{
    /// <summary>
    /// Runs the queue through the real bs2bconvert, lame and flac, found through PATH.
    /// </summary>
    public class ProcessingTests
    {
        /// <summary>
        /// WaitAsync throws a TimeoutException once this passes, so a hung external program fails
        /// the test instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(1);

        /// <summary>
        /// The task is built against the scheduler before it is queued and then returned, so the
        /// test can watch its state and paths.
        /// </summary>
        private static Task Add(Scheduler scheduler, string fileName)
        {
            var task = new Task(scheduler, fileName);
            scheduler.AddNewTask(task);
            return task;
        }

        [Fact]
        public async System.Threading.Tasks.Task StereoWavIsCrossfedAndEncodedToMP3()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                var task = Add(scheduler, files.Wav("song.wav"));
                var taskStates = new List<TaskState>();
                var schedulerStates = new List<Scheduler.SchedulerState>();
                // The handlers are attached before the start so every transition is recorded.
                // Waiting is not expected in the list: adding a task raised no event in
                // SchedulerTests.
                task.OnStatusChanged += sender => taskStates.Add(sender.State);
                scheduler.OnStatusChanged += sender => schedulerStates.Add(sender.State);

                await scheduler.StartProcessingAsync().WaitAsync(Timeout);

                Assert.Equal(new[] { TaskState.Preparing, TaskState.Processing, TaskState.Encoding, TaskState.Finished }, taskStates);
                Assert.Equal(new[] { Scheduler.SchedulerState.Running, Scheduler.SchedulerState.NotRunning }, schedulerStates);
                // With default settings, the output goes beside the source under the encoder's
                // extension.
                Assert.Equal(Path.Combine(files.Folder, "song.mp3"), task.OutputPath);
                // A half-second stereo tone should encode to more than 1000 bytes, which shows
                // real audio was written rather than an empty file.
                Assert.True(new FileInfo(task.OutputPath).Length > 1000);
                Assert.Empty(Directory.GetFiles(scheduler.Settings.TempDirectory));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task MP3SourceIsDecodedAndEncodedToFLAC()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                // The first pass only produces an MP3 to serve as the source, so crossfeeding is
                // turned off for it. Its OutputPath is known before it runs.
                scheduler.Settings.Crossfeeder.PerformCrossfeeding = false;
                string mp3 = Add(scheduler, files.Wav("song.wav")).OutputPath;
                await scheduler.StartProcessingAsync().WaitAsync(Timeout);

                // Clearing the queue makes the second run process the MP3 task alone.
                scheduler.RemoveAllTasks();
                scheduler.Settings.Crossfeeder.PerformCrossfeeding = true;
                // Encoders[1] is the FLAC encoder, as SchedulerTests asserts. The task added next
                // uses the scheduler's settings, so it picks this up.
                scheduler.Settings.PrefferedEncoder = scheduler.Settings.Encoders[1];
                var flac = Add(scheduler, mp3);
                await scheduler.StartProcessingAsync().WaitAsync(Timeout);

                Assert.Equal(TaskState.Finished, flac.State);
                Assert.Equal(Path.Combine(files.Folder, "song.flac"), flac.OutputPath);
                // A FLAC file begins with the ASCII bytes "fLaC". Those four bytes come through
                // ReadAllText unchanged.
                Assert.StartsWith("fLaC", File.ReadAllText(flac.OutputPath));
                Assert.Empty(Directory.GetFiles(scheduler.Settings.TempDirectory));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task FailedTasksSayWhyAndTheOthersGoOn()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                scheduler.Settings.MaxTasksAtOnce = 1;
                // A one-channel source is expected to fail, with an error message that mentions
                // stereo.
                var mono = Add(scheduler, files.Wav("mono.wav", channels: 1));
                var missingProgram = Add(scheduler, files.Wav("other.wav"));
                var good = Add(scheduler, files.Wav("good.wav"));
                // Cloning first means the broken program path applies to this task only, so the
                // two others still run.
                missingProgram.Settings = scheduler.Settings.Clone();
                missingProgram.Settings.Crossfeeder.EXEFilePath = Path.Combine(files.Folder, "no-such-program");

                await scheduler.StartProcessingAsync().WaitAsync(Timeout);

                Assert.Equal(TaskState.Failed, mono.State);
                Assert.Contains("stereo", mono.ErrorMessage);
                Assert.Equal(TaskState.Failed, missingProgram.State);
                Assert.NotEmpty(missingProgram.ErrorMessage);
                Assert.Equal(TaskState.Finished, good.State);
                Assert.True(File.Exists(good.OutputPath));
                Assert.False(File.Exists(mono.OutputPath));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task StopNowCancelsTheRunningTaskAndDeletesItsFiles()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                scheduler.Settings.MaxTasksAtOnce = 1;
                // Sixty seconds of audio keeps the task busy long enough for the stop to arrive
                // while it is still encoding.
                var running = Add(scheduler, files.Wav("long.wav", seconds: 60));
                var waiting = Add(scheduler, files.Wav("next.wav"));
                var encoding = new ManualResetEventSlim();
                running.OnStatusChanged += sender =>
                {
                    if (sender.State == TaskState.Encoding)
                        encoding.Set();
                };

                var run = scheduler.StartProcessingAsync();
                // Wait returns false on timeout, so the assert fails if Encoding is never reached.
                Assert.True(encoding.Wait(Timeout));
                // Stopping now is expected to hand back the same task object that the start
                // returned.
                Assert.Same(run, scheduler.StopProcessingAsync(Scheduler.StopType.Now));
                await run.WaitAsync(Timeout);

                Assert.Equal(Scheduler.SchedulerState.NotRunning, scheduler.State);
                Assert.Equal(TaskState.Cancelled, running.State);
                // With one task at a time, the second never started, and a stop leaves it Waiting.
                Assert.Equal(TaskState.Waiting, waiting.State);
                Assert.False(File.Exists(running.OutputPath));
                Assert.Empty(Directory.GetFiles(scheduler.Settings.TempDirectory));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task StopWithTheEndOfCurrentLetsItFinishAndALaterStartRunsWhatIsLeft()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                scheduler.Settings.MaxTasksAtOnce = 1;
                var running = Add(scheduler, files.Wav("first.wav"));
                var waiting = Add(scheduler, files.Wav("second.wav"));
                var started = new ManualResetEventSlim();
                // The first state change, whatever it is, shows the task has begun.
                running.OnStatusChanged += sender => started.Set();

                var run = scheduler.StartProcessingAsync();
                Assert.True(started.Wait(Timeout));
                // Awaiting this stop covers the running task's completion, so both states are
                // settled at the asserts.
                await scheduler.StopProcessingAsync(Scheduler.StopType.WithTheEndOfCurrent).WaitAsync(Timeout);

                Assert.Equal(TaskState.Finished, running.State);
                Assert.Equal(TaskState.Waiting, waiting.State);

                // A fresh start runs only what is still Waiting.
                await scheduler.StartProcessingAsync().WaitAsync(Timeout);
                Assert.Equal(TaskState.Finished, waiting.State);
            }
        }
    }
}
