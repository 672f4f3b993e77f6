// STAND-IN for the Windows Update Agent API (WUApiLib), an OS service that this machine lacks.
// Only the members that PellaVex's WindowsUpdate calls. It reads the updates from the text file
// named by the environment variable WINDOWS_UPDATE_FILE, one update a line:
//   installed;<yyyy-MM-dd>;<title>     an update in the installed history
//   pending;;<title>                   an update not yet installed
// No variable or no file: no history and nothing pending.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WUApiLib
{
    public class UpdateSession
    {
        public UpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher(Environment.GetEnvironmentVariable("WINDOWS_UPDATE_FILE"));
        }
    }

    public class UpdateHistoryEntry
    {
        public DateTime Date;
        public string Title;
    }

    public class SearchResult
    {
        public List<UpdateHistoryEntry> Updates = new List<UpdateHistoryEntry>();
    }

    public class UpdateSearcher
    {
        private readonly SearchResult Installed = new SearchResult();
        private readonly SearchResult Pending = new SearchResult();

        public UpdateSearcher(string path)
        {
            if (path == null || !File.Exists(path))
            {
                return;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split(new[] { ';' }, 3);
                if (fields.Length < 3)
                {
                    continue;
                }
                UpdateHistoryEntry entry = new UpdateHistoryEntry { Title = fields[2] };
                if (fields[0] == "installed")
                {
                    entry.Date = DateTime.Parse(fields[1], CultureInfo.InvariantCulture);
                    Installed.Updates.Add(entry);
                }
                else if (fields[0] == "pending")
                {
                    Pending.Updates.Add(entry);
                }
            }
        }

        public int GetTotalHistoryCount()
        {
            return Installed.Updates.Count;
        }

        public List<UpdateHistoryEntry> QueryHistory(int startIndex, int count)
        {
            return Installed.Updates.GetRange(startIndex, count);
        }

        public SearchResult Search(string criteria)
        {
            return criteria.Contains("IsInstalled=0") ? Pending : Installed;
        }
    }
}
