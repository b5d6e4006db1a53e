// Stand-in for the phone's status-sharing service (Windows Phone's ShareStatusTask), which these machines lack.
// It only records the status it is given where the user can see it: on the console and in shared-status.log
// in the game's folder.
using System;
using System.IO;

namespace Microsoft.Phone.Tasks
{
    public class ShareStatusTask
    {
        public string Status { get; set; }

        public void Show()
        {
            Console.WriteLine("Shared status: " + Status);
            File.AppendAllText("shared-status.log", Status + Environment.NewLine);
        }
    }
}
