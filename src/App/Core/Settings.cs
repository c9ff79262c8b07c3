/*
 * Keeps the user's options on disk and holds the objects the UI shares: one Settings instance and
 * one Monitor. Load reads the JSON file, keeps the current settings when nothing comes back, and
 * hands the resolved host to the Monitor. Save writes the file back unless the host is in render
 * mode, and logs failures instead of throwing.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Crimson.Netgraph.Core;

namespace Crimson.Netgraph.App
{
    /// <summary>
    /// Host and Overlay, the DataMember fields, make up the persisted contract.
    /// </summary>
    [DataContract]
    public sealed class Settings
    {
        [DataMember]
        public string Host = "1.1.1.1";

        /// <summary>The on-top-of-your-game ping panel.</summary>
        [DataMember]
        public bool Overlay;
    }

    /// <summary>Persisted options + the live objects the UI and overlay share.</summary>
    public static class State
    {
        public static Settings Settings = new Settings();

        public static readonly Monitor Mon = new Monitor();

        private static string Path
        {
            get
            {
                return System.IO.Path.Combine(Kit.Host.DataDir, "netgraph.json");
            }
        }

        public static void Load()
        {
            string err;
            Settings loaded = Crimson.Core.Json.Load<Settings>(Path, out err);
            // A null result leaves the current Settings, which start as defaults, in place; err is
            // not inspected.
            if (loaded != null)
            {
                Settings = loaded;
            }

            // Settings keeps the raw choice, such as "gateway", while the Monitor receives the
            // resolved address.
            Mon.Host = ResolveHost(Settings.Host);
        }

        public static void Save()
        {
            if (Kit.Host.RenderMode)
            {
                return;
            }

            try
            {
                Crimson.Core.Json.Save(Path, Settings);
            }
            catch (Exception ex)
            {
                Kit.Host.Log(ex);
            }
        }

        /// <summary>"gateway" is a friendly target — resolve it to your actual router IP.</summary>
        public static string ResolveHost(string h)
        {
            if (h == "gateway")
            {
                return Gateway() ?? "1.1.1.1";
            }

            return string.IsNullOrWhiteSpace(h) ? "1.1.1.1" : h;
        }

        public static string Gateway()
        {
            try
            {
                // The first interface that is up and has an IPv4 gateway wins; IPv6 gateways are
                // skipped, and any error yields null.
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up)
                    {
                        continue;
                    }

                    foreach (GatewayIPAddressInformation g in ni.GetIPProperties().GatewayAddresses)
                    {
                        if (g.Address != null && g.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return g.Address.ToString();
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }
    }
}
