using System;
using System.IO;

namespace Crimson.Kit
{
    /// <summary>What the kit needs from the app around it: where files live, logging, toasts, branding.</summary>
    public static class Host
    {
        /// <summary>The folder of the apps' settings files.</summary>
        public static string DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Crimson");

        /// <summary>Set when the app only renders its pages: settings are not written.</summary>
        public static bool RenderMode;

        public static string LogoIcon = "logo";

        public static string Version { get { return typeof(Host).Assembly.GetName().Version.ToString(3); } }

        public static void Log(Exception e)
        {
            try
            {
                Directory.CreateDirectory(DataDir);
                File.AppendAllText(Path.Combine(DataDir, "log.txt"), DateTime.Now.ToString("s") + " " + e.GetType().Name + ": " + e.Message + Environment.NewLine);
            }
            catch { }
        }

        public static void Toast(string message, bool error)
        {
            if (Shell.Current != null) Shell.Current.ShowToast(message, error);
        }
    }
}
