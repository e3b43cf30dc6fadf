/*
 * Checks queue bookkeeping, config persistence, output-path naming and LAME argument building.
 * None of these tests runs an external program.
 */
using System.IO;
using Xunit;

namespace BS2BFrontendCore.Tests
{
    public class SchedulerTests
    {
        [Fact]
        public void QueueKeepsItsOrderAfterARemoval()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                // These files are never created; the tasks are only queued, never run.
                var first = new Task(scheduler, "a.wav");
                var second = new Task(scheduler, "b.mp3");
                var third = new Task(scheduler, "c.flac");
                int events = 0;

                foreach (var task in new[] { first, second, third })
                {
                    task.OnStatusChanged += sender => events++;
                    scheduler.AddNewTask(task);
                }

                scheduler.RemoveTask(second);

                // Neither adding nor removing tasks raised a status event.
                Assert.Equal(0, events);
                Assert.Equal(new[] { first, third }, scheduler.Tasks);
                // Removing second shifts third from index 2 to 1, and both IndexOf overloads must
                // agree on that.
                Assert.Equal(1, scheduler.Tasks.IndexOf(third));
                Assert.Equal(1, scheduler.Tasks.IndexOf(third.ID));
                Assert.Equal(-1, scheduler.Tasks.IndexOf(second.ID));
                Assert.Same(first, scheduler.Tasks.GetTaskByID(first.ID));
                Assert.Null(scheduler.Tasks.GetTaskByID(second.ID));

                scheduler.RemoveAllTasks();
                Assert.Empty(scheduler.Tasks);
            }
        }

        [Fact]
        public void SettingsAreWrittenUnlessPausedAndReadBackByANewScheduler()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                string config = Path.Combine(files.Folder, "settings.cfg");

                // A change is written at once.
                scheduler.Settings.Crossfeeder.Options = CrossfeedOptions.M;
                // A second scheduler reading the same config already sees M, so the assignment was
                // written straight away.
                Assert.Equal(CrossfeedOptions.M, files.NewScheduler().Settings.Crossfeeder.Options);

                scheduler.PauseWritingSettingToTheConfig();
                var lame = (LameMP3Encoder)scheduler.Settings.Encoders[0];
                lame.EncType = LameMP3Encoder.MP3EncodingType.ABR;
                lame.CBRRate = 256;
                scheduler.Settings.PrefferedEncoder = scheduler.Settings.Encoders[1];
                scheduler.Settings.OutputSettings.OutputDirectory = "/music/out";
                // This snapshot is taken while writing is paused, so it holds none of the four
                // changes above.
                string written = File.ReadAllText(config);

                scheduler.ResumeWritingSettingToTheConfig();
                // Resuming alone writes nothing; the pending changes reach the file only through
                // FlushSettingsToConfig.
                Assert.Equal(written, File.ReadAllText(config));
                scheduler.FlushSettingsToConfig();

                var settings = new Scheduler(config).Settings;
                var readLame = (LameMP3Encoder)settings.Encoders[0];
                // Reading back restores the preferred encoder as the very instance in Encoders,
                // not a separate copy.
                Assert.Same(settings.Encoders[1], settings.PrefferedEncoder);
                Assert.IsType<FLACEncoder>(settings.PrefferedEncoder);
                Assert.Equal(LameMP3Encoder.MP3EncodingType.ABR, readLame.EncType);
                // CBRRate is kept under ABR because ABR builds its arguments from it, for example
                // --abr 160 below.
                Assert.Equal(256, readLame.CBRRate);
                Assert.Equal(CrossfeedOptions.M, settings.Crossfeeder.Options);
                Assert.Equal("/music/out", settings.OutputSettings.OutputDirectory);
            }
        }

        [Fact]
        public void OutputPathFollowsTheTasksOwnSettingsAndThenTheSchedulers()
        {
            using (var files = new TestFiles())
            {
                var scheduler = files.NewScheduler();
                string source = Path.Combine(files.Folder, "song.wav");
                var task = new Task(scheduler, source);
                string elsewhere = Path.Combine(files.Folder, "out");

                // The default output sits beside the source with the MP3 extension.
                Assert.Equal(Path.Combine(files.Folder, "song.mp3"), task.OutputPath);

                var own = scheduler.Settings.Clone();
                own.PrefferedEncoder = own.Encoders[1];
                own.OutputSettings.OutputDirectory = elsewhere;
                task.Settings = own;
                Assert.Equal(Path.Combine(elsewhere, "song.flac"), task.OutputPath);
                // The clone is independent, so the scheduler's preferred encoder is still the
                // first one.
                Assert.Same(scheduler.Settings.Encoders[0], scheduler.Settings.PrefferedEncoder);

                // Back on the scheduler's settings, it follows their changes; with no encoder the
                // WAV output would be the source itself, and is named apart from it.
                task.ApplyDefaultSettings();
                scheduler.Settings.PrefferedEncoder = null;
                // With no encoder the output would have been song.wav again, so it is named
                // song.bs2b.wav instead.
                Assert.Equal(Path.Combine(files.Folder, "song.bs2b.wav"), task.OutputPath);
            }
        }

        [Fact]
        public void LameArgumentsFollowTheEncodingType()
        {
            // CBRRate feeds both CBR and ABR, while VBRQuality feeds VBR only.
            var lame = new LameMP3Encoder { CBRRate = 160, VBRQuality = 3 };

            lame.EncType = LameMP3Encoder.MP3EncodingType.CBR;
            // Both paths are passed in double quotes.
            Assert.Equal("-b 160 \"in.wav\" \"out.mp3\"", lame.GetEncodingArguments("in.wav", "out.mp3"));

            // Index 3 of the LAME panel is "Standard (low)": one step below LAME's standard -V 2.
            lame.EncType = LameMP3Encoder.MP3EncodingType.VBR;
            Assert.Equal("-V 3 \"in.wav\" \"out.mp3\"", lame.GetEncodingArguments("in.wav", "out.mp3"));

            lame.EncType = LameMP3Encoder.MP3EncodingType.ABR;
            Assert.Equal("--abr 160 \"in.wav\" \"out.mp3\"", lame.GetEncodingArguments("in.wav", "out.mp3"));
        }
    }
}
