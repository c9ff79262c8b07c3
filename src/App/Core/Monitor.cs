/*
 * Measures latency by pinging one host on a background thread and turns the results into shared
 * statistics. Loop pings Host and appends each Sample to a buffer capped at Capacity. While still
 * holding the lock, it computes a NetStats over the last Window samples, then raises Updated with
 * the new sample and those stats. Snapshot hands out copies of the buffer so other threads can
 * read it without racing the loop. PingOnce, ComputeStats and Rate are static and depend only on
 * their arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;

namespace Crimson.Netgraph.Core
{
    /// <summary>
    /// One sample. A ping either returns a time or it's lost.
    /// </summary>
    public sealed class Sample
    {
        /// <summary>
        /// Round-trip time in milliseconds; stays 0 when Lost is true.
        /// </summary>
        public double Ms;
        public bool Lost;
        /// <summary>
        /// Set when the Sample is constructed, in UTC.
        /// </summary>
        public DateTime T = DateTime.UtcNow;
    }

    /// <summary>
    /// The numbers the whole app reads — sample, average, jitter, loss — rolled
    /// up over the rolling window. One place computes them, so the HUD, the
    /// graph and the overlay can't disagree.
    /// </summary>
    public sealed class NetStats
    {
        /// <summary>
        /// Loss is a percentage from 0 to 100 of the window, rounded to one decimal; the other
        /// numbers are milliseconds and stay 0 when the window has no successful samples.
        /// </summary>
        public double Current;
        public double Avg;
        public double Min;
        public double Max;
        public double Jitter;
        public double Loss;
        /// <summary>"Excellent" / "Good" / "Unstable" / "Bad" / "No connection", or "—" when there's no data.</summary>
        public string Quality = "—";
        public string Color = "#8A93AD";
    }

    /// <summary>
    /// Background ping loop → <see cref="NetStats"/> → an event the UI listens
    /// to. Pings only; never reads a game or touches a process.
    /// </summary>
    public sealed class Monitor
    {
        public string Host = "1.1.1.1";
        public int IntervalMs = 1000;
        /// <summary>
        /// Capacity bounds the stored history that the graph draws; Window is how many of the
        /// newest samples feed the statistics, and a Window larger than the buffer simply uses the
        /// whole buffer.
        /// </summary>
        public int Capacity = 120;
        public int Window = 30;

        /// <summary>
        /// The "gateway" entry is a keyword rather than an address; State.ResolveHost turns it into
        /// the router's IPv4 address.
        /// </summary>
        public static readonly Target[] Targets = new[]
        {
            new Target("Cloudflare (1.1.1.1)", "1.1.1.1"),
            new Target("Google (8.8.8.8)", "8.8.8.8"),
            new Target("Your router (gateway)", "gateway"),
        };

        /// <summary>
        /// Only read or changed while holding _lock; the oldest sample sits at index 0.
        /// </summary>
        private readonly List<Sample> _buf = new List<Sample>();
        private readonly object _lock = new object();
        private Thread _t;
        /// <summary>
        /// Volatile so the loop thread sees the write from Stop without taking a lock.
        /// </summary>
        private volatile bool _run;

        public event Action<Sample, NetStats> Updated;

        /// <summary>
        /// The copy is taken under the lock, so the caller can enumerate it while Loop keeps
        /// appending.
        /// </summary>
        public List<Sample> Snapshot()
        {
            lock (_lock)
            {
                return new List<Sample>(_buf);
            }
        }

        public void Start()
        {
            // A Start while the loop flag is already set returns without creating another thread.
            if (_run)
            {
                return;
            }

            _run = true;
            // A background thread, so it does not keep the process alive on exit.
            _t = new Thread(Loop) { IsBackground = true };
            _t.Start();
        }

        public void Stop()
        {
            // Only clears the flag; the loop notices it within about 50 ms of sleep, or after the
            // current ping's 1-second timeout.
            _run = false;
        }

        private void Loop()
        {
            while (_run)
            {
                // The ping runs outside the lock so Snapshot callers aren't blocked for up to a
                // second.
                Sample s = PingOnce(Host);
                NetStats st;
                lock (_lock)
                {
                    _buf.Add(s);
                    // Drops the oldest samples first: with Capacity 120, the 121st sample evicts
                    // index 0.
                    while (_buf.Count > Capacity)
                    {
                        _buf.RemoveAt(0);
                    }

                    // Computed inside the lock so the stats describe exactly the buffer contents
                    // just written.
                    st = ComputeStats(_buf, Window);
                }

                try
                {
                    // Copying the delegate keeps the null check and the call on the same handler
                    // list even if one unsubscribes in between. Handlers run on this background
                    // thread, and any exception they throw is swallowed so the loop keeps going.
                    var u = Updated;
                    if (u != null)
                    {
                        u(s, st);
                    }
                }
                catch
                {
                }

                // Sleep in small slices so Stop() shuts the thread promptly.
                for (int waited = 0; waited < IntervalMs && _run; waited += 50)
                {
                    // With IntervalMs 1000 that is 20 slices, so the full period is the ping time
                    // plus the interval.
                    Thread.Sleep(50);
                }
            }
        }

        // ---- pure functions (unit-testable) ----

        public static Sample PingOnce(string host)
        {
            try
            {
                using (var p = new Ping())
                {
                    // Waits at most 1000 ms for a reply; a null reply, any non-success status or
                    // an exception all yield a lost sample with Ms 0.
                    PingReply r = p.Send(host, 1000);
                    if (r != null && r.Status == IPStatus.Success)
                    {
                        return new Sample { Ms = r.RoundtripTime, Lost = false };
                    }
                }
            }
            catch
            {
            }

            return new Sample { Ms = 0, Lost = true };
        }

        /// <summary>
        /// Null or empty input returns a NetStats with Quality "—". Otherwise only the newest
        /// min(window, count) samples count: with 120 samples and window 30, that is indices 90 to
        /// 119.
        /// </summary>
        public static NetStats ComputeStats(IList<Sample> all, int window)
        {
            var st = new NetStats();
            if (all == null || all.Count == 0)
            {
                return st;
            }

            int n = Math.Min(window, all.Count);
            var recent = new List<Sample>();
            for (int i = all.Count - n; i < all.Count; i++)
            {
                recent.Add(all[i]);
            }

            List<double> values = recent.Where(s => !s.Lost).Select(s => s.Ms).ToList();
            // Loss counts lost samples against the whole window: 3 lost out of 30 gives 10.0.
            st.Loss = Math.Round(100.0 * recent.Count(s => s.Lost) / recent.Count, 1);

            // When every sample in the window was lost, Current, Avg, Min, Max and Jitter stay 0.
            if (values.Count == 0)
            {
                st.Quality = "No connection";
                st.Color = "#FF2D4B";
                return st;
            }

            // Reads the last sample of the full list, which is also the last sample of the window.
            st.Current = all[all.Count - 1].Lost ? 0 : all[all.Count - 1].Ms;
            st.Avg = Math.Round(values.Average());
            st.Min = values.Min();
            st.Max = values.Max();

            // Jitter = average change between consecutive samples.
            double sum = 0;
            // Lost samples are already filtered out, so the values on either side of a loss are
            // compared directly: values 20, 30, 25 give (10 + 5) / 2 = 7.5.
            for (int i = 1; i < values.Count; i++)
            {
                sum += Math.Abs(values[i] - values[i - 1]);
            }

            // A single value has no pairs, so jitter is 0.
            st.Jitter = values.Count > 1 ? Math.Round(sum / (values.Count - 1), 1) : 0;
            Tuple<string, string> rate = Rate(st.Avg, st.Jitter, st.Loss);
            st.Quality = rate.Item1;
            st.Color = rate.Item2;
            return st;
        }

        /// <summary>
        /// Checks run from worst to best and the first match wins, so any one metric can pull the
        /// rating down. Example: avg 50, jitter 7.5, loss 0 misses Bad and Unstable, then ping ≥ 45
        /// gives Good; the same numbers with loss 10 give Bad.
        /// </summary>
        public static Tuple<string, string> Rate(double ping, double jitter, double loss)
        {
            if (loss > 5 || ping >= 120 || jitter >= 30)
            {
                return Tuple.Create("Bad", "#FF2D4B");
            }

            if (loss > 1 || ping >= 80 || jitter >= 15)
            {
                return Tuple.Create("Unstable", "#FFC53D");
            }

            if (ping >= 45 || jitter >= 8)
            {
                return Tuple.Create("Good", "#29E3FF");
            }

            return Tuple.Create("Excellent", "#2BF5A0");
        }
    }

    public sealed class Target
    {
        public string Name;
        public string Host;

        public Target(string n, string h)
        {
            Name = n;
            Host = h;
        }

        /// <summary>
        /// Returns Name, so lists and combo boxes that fall back to ToString show the friendly
        /// label.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
