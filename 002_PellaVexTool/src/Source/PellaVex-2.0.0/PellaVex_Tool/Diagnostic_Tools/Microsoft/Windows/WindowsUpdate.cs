/*
 * Queries the Windows Update Agent API. UpdateHistory prints the date and title of each
 * installed-update history entry. CheckIsOSUpdated stores the number of pending software updates
 * in UpToDate.
 */
using System;
using WUApiLib;

namespace PellaVex.Diagnostic_Tools.Microsoft.Windows
{
    public class WindowsUpdate
    {
        public int WindowsUpdateTimeOut;
        //0 = up to date, > 0 = pending updates, -1 = undetermined
        public int UpToDate = -1;

        public WindowsUpdate(int timeOut)
        {
            WindowsUpdateTimeOut = timeOut;
        }

        public void UpdateHistory(bool verbose)
        {
            UpdateSearcher updateSearcher = new UpdateSession().CreateUpdateSearcher();
            int count = updateSearcher.GetTotalHistoryCount();
            // Starts at index 0 and asks for the full total, so the whole history is listed.
            foreach (UpdateHistoryEntry entry in updateSearcher.QueryHistory(0, count))
            {
                Console.WriteLine("{0:dd/MM/yyyy} | {1}", entry.Date, entry.Title);
            }
            if (verbose)
            {
                Console.WriteLine("Total de atualizações instaladas: {0}", count);
            }
        }

        public void CheckIsOSUpdated()
        {
            UpdateSearcher updateSearcher = new UpdateSession().CreateUpdateSearcher();
            // Counts software updates not yet installed; UpToDate keeps -1 until this returns,
            // including when Search throws.
            UpToDate = updateSearcher.Search("IsInstalled=0 and Type='Software'").Updates.Count;
        }
    }
}
