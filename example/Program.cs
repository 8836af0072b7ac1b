/*
 * Creates an empty storage folder at the NetworkUserStorageArea setting, sets the user id and
 * queues one event of each argument kind on the shared logger. It then sleeps past one flush
 * interval and prints each stored file's name and content. Those files are written by the logger's
 * timer, not by this method. Any file found is therefore the result of a timed flush.
 */
using System;
using System.IO;
using System.Threading;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.EventsManager;
using Telbeno.Lmo.Helper;

namespace Telbeno.Lmo.Example
{
    /// <summary>
    /// Logs one event of each kind, waits for the timer's flush and prints what was stored.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Runs the example.
        /// </summary>
        public static void Main()
        {
            // The storage area stands beside the program, where a deployment's network share would be.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The setting can be a relative path, and it resolves against the base directory set
            // just above.
            string area = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("NetworkUserStorageArea");
            // Clearing the folder first means only this run's files get printed.
            if (Directory.Exists(area))
            {
                Directory.Delete(area, true);
            }
            Directory.CreateDirectory(area);

            // This must be set before the Prepare calls, because the prepared arguments take their
            // UserId from these preferences.
            Preferences.Current.CurrentTelbenoUserId = "example-user";
            LmoEventLogger logger = LmoEventLogger.Current;
            Guid documentId = Guid.NewGuid();
            Uri caseUrl = new Uri("https://cases.example/case/12");
            PinnedItem pin = new PinnedItem
            {
                PinId = Guid.NewGuid().ToString(),
                Title = "A pinned post",
                Url = new Uri("https://blog.example/post"),
                NotesPreview = "Read again"
            };

            logger.InsertEvent(Guid.NewGuid(), Guid.Empty, logger.PrepareDefaultEventArguments("Document opened", LmoAction.BlogLink, documentId));
            logger.InsertEvent(Guid.NewGuid(), Guid.Empty, logger.PrepareInitEventArguments("Init", LmoAction.BlogLink, documentId, "Session started"));
            // The int 1 becomes the citation's signal. The URL is passed as a string, and a
            // relative one would throw UriFormatException.
            logger.InsertEvent(Guid.NewGuid(), Guid.Empty, logger.PrepareCitationTypeEventArguments(1, "Case v. Case", caseUrl.ToString(), LmoAction.Pinned, documentId, "12 U.S. 34", new Uri("https://cases.example/shep/12")));
            logger.InsertEvent(Guid.NewGuid(), Guid.Empty, logger.PreapreHyperlinkTypeEventArguemnts("A blog post", "https://blog.example/post", LmoAction.BlogLink, documentId));
            logger.InsertEvent(Guid.NewGuid(), Guid.Empty, logger.PreparePinEventArguments(pin, documentId));

            // Thread.Sleep takes milliseconds, so the interval is in seconds with one second of
            // margin. For example, an interval of 1 sleeps 2000 ms.
            Thread.Sleep((LmoEventLogger.FlushInterval + 1) * 1000);
            foreach (string file in Directory.GetFiles(area))
            {
                Console.WriteLine(Path.GetFileName(file));
                Console.WriteLine(File.ReadAllText(file));
            }
        }
    }
}
