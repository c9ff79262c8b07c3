/*
 * Tests for the netgraph app's settings, live monitoring and startup switch, and for the pure
 * statistics and quality bands. AppTests goes through the shared static State and Host: each test
 * first points the data folder at its own settings file, then calls State.Load so that
 * State.Settings and State.Mon are rebuilt from that file. StatsTests calls Monitor.ComputeStats
 * and Monitor.Rate directly, with hand-made samples.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ManualResetEventSlim = System.Threading.ManualResetEventSlim;
using Crimson.Netgraph.App;
using Crimson.Netgraph.Core;
using Xunit;

namespace Crimson.Netgraph.Tests
{
    /// <summary>State, Host and the registry are shared: these run one after another (one class).</summary>
    public class AppTests
    {
        /// <summary>Points the kit's data folder at a fresh temp folder holding this netgraph.json.</summary>
        private static string UseSettings(string json)
        {
            string dir = Path.Combine(Path.GetTempPath(), "netgraph-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Host.DataDir is a static field, so every later test and load reads this folder until
            // another test calls this again.
            Kit.Host.DataDir = dir;
            string file = Path.Combine(dir, "netgraph.json");
            File.WriteAllText(file, json);
            return file;
        }

        [Fact]
        public void LiveMonitoringBringsARatedSample()
        {
            // Overlay is set to false so that loading doesn't need the overlay.
            UseSettings("{\"Host\":\"127.0.0.1\",\"Overlay\":false}");
            State.Load();
            Assert.Equal("127.0.0.1", State.Mon.Host);

            Sample sample = null;
            NetStats stats = null;
            var got = new ManualResetEventSlim();
            Action<Sample, NetStats> first = (s, st) =>
            {
                State.Mon.Stop(); // on the monitor's own thread: no second ping
                sample = s;
                stats = st;
                got.Set();
            };
            State.Mon.Updated += first;
            try
            {
                State.Mon.Start();
                // This pings the loopback address for real; the handler sets the event once the
                // first sample arrives, and the wait fails after ten seconds.
                Assert.True(got.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Stopping again here also stops the monitor when the wait times out and the
                // handler never ran.
                State.Mon.Stop();
                State.Mon.Updated -= first;
            }

            Assert.False(sample.Lost);
            Assert.Contains(stats.Quality, new[] { "Excellent", "Good", "Unstable", "Bad" });
        }

        [Fact]
        public void PingTargetIsSavedAndReadBack()
        {
            UseSettings("{\"Host\":\"127.0.0.1\",\"Overlay\":false}");
            State.Load();

            Program.SetTarget("");
            State.Load();
            Assert.Equal("", State.Settings.Host);
            // An empty target is kept as "" in the settings, while the monitor pings whatever
            // ResolveHost picks for it.
            Assert.Equal(State.ResolveHost(""), State.Mon.Host);

            Program.SetTarget("127.0.0.1");
            Assert.Equal("127.0.0.1", State.Mon.Host);
            // A fresh Settings object before Load proves the host comes back from the file and
            // isn't just left in memory.
            State.Settings = new Settings();
            State.Load();
            Assert.Equal("127.0.0.1", State.Settings.Host);
            Assert.Equal("127.0.0.1", State.Mon.Host);
        }

        [Fact]
        public void StartWithWindowsTurnsOnAndOff()
        {
            Program.SetStartup(true);
            Assert.True(Program.StartsWithWindows());
            Program.SetStartup(false);
            Assert.False(Program.StartsWithWindows());
        }

        [Fact]
        public void CorruptSettingsFileKeepsTheSettingsHad()
        {
            string file = UseSettings("{\"Host\":\"127.0.0.1\",\"Overlay\":true}");
            State.Load();
            Settings had = State.Settings;

            // The JSON is cut off mid-string, so it can't be parsed.
            File.WriteAllText(file, "{\"Host\":\"127.0");
            State.Load();
            // The failed load keeps the very same Settings object and leaves the monitor's host
            // unchanged.
            Assert.Same(had, State.Settings);
            Assert.Equal("127.0.0.1", State.Mon.Host);

            string err;
            Assert.Null(Crimson.Core.Json.Load<Settings>(file, out err));
            Assert.NotNull(err);
        }
    }

    public class StatsTests
    {
        private static Sample Ok(double ms)
        {
            return new Sample { Ms = ms };
        }

        private static Sample Lost()
        {
            return new Sample { Lost = true };
        }

        [Fact]
        public void StatsCoverOnlyTheWindow()
        {
            // A window of 4 takes the last four samples: 10, 30, lost, 20. Loss is 1/4 = 25%, Avg
            // is (10+30+20)/3 = 20, and Jitter is the mean of |30-10| and |20-30| = 15. That loss
            // gives "Bad" even though the ping is low.
            NetStats st = Monitor.ComputeStats(new List<Sample> { Lost(), Ok(10), Ok(30), Lost(), Ok(20) }, 4);
            Assert.Equal(25, st.Loss);
            Assert.Equal(20, st.Current);
            Assert.Equal(20, st.Avg);
            Assert.Equal(15, st.Jitter);
            Assert.Equal(10, st.Min);
            Assert.Equal(30, st.Max);
            Assert.Equal("Bad", st.Quality);
        }

        [Fact]
        public void StatsWithNoAnswerOrNoSamples()
        {
            // The window of 2 holds only the two lost samples, so the earlier answer at 10 ms
            // doesn't count.
            NetStats none = Monitor.ComputeStats(new List<Sample> { Ok(10), Lost(), Lost() }, 2);
            Assert.Equal(100, none.Loss);
            Assert.Equal("No connection", none.Quality);
            Assert.Equal("—", Monitor.ComputeStats(new List<Sample>(), 30).Quality);
        }

        [Theory]
        [InlineData(44.9, 7.9, 1, "Excellent")]
        [InlineData(45, 0, 0, "Good")]
        [InlineData(0, 8, 0, "Good")]
        [InlineData(80, 0, 0, "Unstable")]
        [InlineData(0, 15, 0, "Unstable")]
        [InlineData(0, 0, 1.1, "Unstable")]
        [InlineData(120, 0, 0, "Bad")]
        [InlineData(0, 30, 0, "Bad")]
        [InlineData(0, 0, 5.1, "Bad")]
        public void RateBandsAtTheirEdges(double ping, double jitter, double loss, string quality)
        {
            // Each row puts one measure just below or at a band edge and leaves the others at
            // zero.
            Assert.Equal(quality, Monitor.Rate(ping, jitter, loss).Item1);
        }
    }
}
