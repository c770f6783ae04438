// Stand-in for NETCommon, the maker's common library, which is not to be had here.
// Only the members that Image2Pdf calls, written from how it calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace NETCommon
{
    public static class Utils
    {
        /// <summary>The exception's message followed by its inner exceptions' messages.</summary>
        public static string GetExceptionMessage(Exception ex)
        {
            StringBuilder text = new StringBuilder(ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                text.Append(" ").Append(inner.Message);
            }
            return text.ToString();
        }
    }
}

namespace NETCommon.App
{
    public class CommonComponentPolicy
    {
        public static readonly CommonComponentPolicy Current = new CommonComponentPolicy();

        /// <summary>Sets up the Windows Forms part before any dialog can open, with no display needed
        /// (under Mono, EnableVisualStyles would open one even for a console run).</summary>
        public void Init()
        {
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}

namespace NETCommon.Security
{
    public static class FileName
    {
        /// <summary>True for an existing file; false, never a throw, otherwise.</summary>
        public static bool SafeFileExists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }
    }
}

namespace NETCommon.Shell
{
    /// <summary>Options are "/name" or "/name:value"; names match ignoring case.</summary>
    public class CommandLine
    {
        readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLine(string[] args)
        {
            foreach (string arg in args)
            {
                if (!arg.StartsWith("/")) continue;

                int colon = arg.IndexOf(':');
                if (colon < 0)
                {
                    options[arg.Substring(1)] = "";
                }
                else
                {
                    options[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
                }
            }
        }

        public bool IsOptionExists(string name)
        {
            return options.ContainsKey(name);
        }

        /// <summary>The option's value, "" when given with none; the default only when it is absent.</summary>
        public string GetString(string name, string defaultValue)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : defaultValue;
        }
    }
}
