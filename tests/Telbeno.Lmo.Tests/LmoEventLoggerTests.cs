/*
 * Checks the logger against its static queue, its timer and the shared preferences. Each test
 * queues events under fresh Guids, flushes them itself or waits for the timer, and then searches
 * the storage folder's JSON files for those Guids. Files still held open by the writer are
 * skipped, and lookups are retried until a deadline. The argument tests call the Prepare methods
 * directly and check each field they fill from their inputs and the preferences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telbeno.Lmo.Common;
using Telbeno.Lmo.EventsManager;
using Telbeno.Lmo.Helper;
using Xunit;

namespace Telbeno.Lmo.Tests
{
    /// <summary>
    /// Tests of the logger's jobs. Its state is static and its timer flushes every second, so
    /// the tests stay in this one class, which runs them one at a time, and look for their own
    /// event ids in the storage area.
    /// </summary>
    public class LmoEventLoggerTests
    {
        /// <summary>
        /// This is the full path, so deleting and recreating the folder hits the same place
        /// whatever the working directory is.
        /// </summary>
        private static readonly string _area;

        static LmoEventLoggerTests()
        {
            // This must run before the first setting is read, because the settings come from the
            // file chosen here, the test assembly's own .config.
            AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", typeof(LmoEventLoggerTests).Assembly.Location + ".config");
            _area = Path.GetFullPath(TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("NetworkUserStorageArea"));
        }

        /// <summary>
        /// xUnit builds a new instance for each test. This restores the static preferences and the
        /// folder, which earlier tests may have switched off or deleted.
        /// </summary>
        public LmoEventLoggerTests()
        {
            Directory.CreateDirectory(_area);
            Preferences.Current.IsEventLogDisabled = false;
            Preferences.Current.CurrentTelbenoUserId = "user-7";
        }

        /// <summary>
        /// Queues on a new random document with the Pinned action. The text is what the stored-file
        /// assertions search for.
        /// </summary>
        private static LmoEventArguments TextArguments(string text)
        {
            return LmoEventLogger.Current.PrepareDefaultEventArguments(text, LmoAction.Pinned, Guid.NewGuid());
        }

        /// <summary>
        /// This is lazy: each enumeration lists the folder again. The service writes with
        /// FileShare.None, so a file still being written throws IOException on read and is skipped.
        /// </summary>
        private static IEnumerable<string> StoredFiles()
        {
            foreach (string path in Directory.GetFiles(_area))
            {
                string text;
                try
                {
                    text = File.ReadAllText(path);
                }
                catch (IOException)
                {
                    continue; // still being written
                }
                yield return text;
            }
        }

        /// <summary>
        /// Polls every 100 ms for up to 5 seconds and returns the text of the first file that
        /// mentions the id.
        /// </summary>
        private static string WaitForStored(Guid eventId)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.Elapsed < TimeSpan.FromSeconds(5))
            {
                string stored = StoredFiles().FirstOrDefault(text => text.Contains(eventId.ToString()));
                if (stored != null)
                {
                    return stored;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("Event " + eventId + " was not stored.");
        }

        [Fact]
        public void InsertEventRefusesNullArgumentsAndWhileLoggingIsDisabled()
        {
            // Null arguments are refused without queuing anything.
            Assert.False(LmoEventLogger.Current.InsertEvent(Guid.NewGuid(), Guid.Empty, null));
            // While logging is disabled, even valid arguments are refused. The flag is turned back
            // on so the third call can show that queuing works.
            Preferences.Current.IsEventLogDisabled = true;
            Assert.False(LmoEventLogger.Current.InsertEvent(Guid.NewGuid(), Guid.Empty, TextArguments("refused")));
            Preferences.Current.IsEventLogDisabled = false;
            Assert.True(LmoEventLogger.Current.InsertEvent(Guid.NewGuid(), Guid.Empty, TextArguments("queued")));
        }

        [Fact]
        public void InsertEventsToUserStoratgeStoresTheQueuedEventsWithTheirArguments()
        {
            Guid first = Guid.NewGuid();
            Guid second = Guid.NewGuid();
            Guid parent = Guid.NewGuid();
            // Both events share one parent. The stored JSON must then carry that parent id in its
            // quoted Guid form.
            LmoEventLogger.Current.InsertEvent(first, parent, TextArguments("first text"));
            LmoEventLogger.Current.InsertEvent(second, parent, TextArguments("second text"));

            // Flushes at once instead of waiting for the timer tick.
            LmoEventLogger.InsertEventsToUserStoratge();

            string stored = WaitForStored(first);
            Assert.Contains("first text", stored);
            Assert.Contains("\"ParentEventId\":\"" + parent + "\"", stored);
            Assert.Contains("second text", WaitForStored(second));

            // Events added on another thread while flushes run are none of them lost.
            Guid[] added = Enumerable.Range(0, 200).Select(i => Guid.NewGuid()).ToArray();
            // Adds 200 events with short spin gaps, so the inserts interleave with the flushes
            // that the loop below runs on this thread.
            Thread adder = new Thread(() => Array.ForEach(added, id => { LmoEventLogger.Current.InsertEvent(id, Guid.Empty, TextArguments("added")); Thread.SpinWait(20000); }));
            adder.Start();
            while (adder.IsAlive)
            {
                LmoEventLogger.InsertEventsToUserStoratge();
                Thread.SpinWait(20000);
            }
            // A last flush picks up events added after the loop's final flush.
            LmoEventLogger.InsertEventsToUserStoratge();
            Guid[] missing = added;
            // Retries up to 50 times, 100 ms apart, because files may still be open for writing.
            // The sleep runs after each check.
            for (int attempt = 0; attempt < 50 && missing.Length > 0; attempt++, Thread.Sleep(100))
            {
                // Splitting all stored text on quote marks turns every JSON string value into a
                // set element, so each Guid is matched exactly.
                HashSet<string> storedValues = new HashSet<string>(string.Concat(StoredFiles()).Split('"'));
                missing = added.Where(id => !storedValues.Contains(id.ToString())).ToArray();
            }
            Assert.Empty(missing);
        }

        [Fact]
        public void TimerFlushesTheQueueAndDropsItWhileLoggingIsDisabled()
        {
            Guid dropped = Guid.NewGuid();
            Guid flushed = Guid.NewGuid();
            LmoEventLogger.Current.InsertEvent(dropped, Guid.Empty, TextArguments("dropped"));
            // The 2500 ms spans at least two one-second ticks. The test expects the timer to
            // discard the queued "dropped" event while logging is disabled.
            Preferences.Current.IsEventLogDisabled = true;
            Thread.Sleep(2500);
            Preferences.Current.IsEventLogDisabled = false;
            // This event is queued after logging is turned back on, and no manual flush is made,
            // so only the timer can store it.
            LmoEventLogger.Current.InsertEvent(flushed, Guid.Empty, TextArguments("flushed"));

            WaitForStored(flushed);
            Assert.DoesNotContain(StoredFiles(), text => text.Contains(dropped.ToString()));
        }

        [Fact]
        public void UnreachableAreaKeepsTheQueueForTheNextFlush()
        {
            Guid kept = Guid.NewGuid();
            // With the folder gone, creating the file with FileMode.CreateNew throws.
            Directory.Delete(_area, true);
            LmoEventLogger.Current.InsertEvent(kept, Guid.Empty, TextArguments("kept"));

            LmoEventLogger.InsertEventsToUserStoratge();
            // A failed flush must not recreate the folder.
            Assert.False(Directory.Exists(_area));

            Directory.CreateDirectory(_area);
            // After the folder returns, the event queued before the failure must still be stored.
            LmoEventLogger.InsertEventsToUserStoratge();
            Assert.Contains("kept", WaitForStored(kept));
        }

        [Fact]
        public void FlushIntervalIsTheConfiguredEventsFlushTimer()
        {
            // The test's .config sets the flush interval to 1.
            Assert.Equal(1, LmoEventLogger.FlushInterval);
        }

        [Fact]
        public void TextEventArgumentsCarryUserDocumentAndText()
        {
            Guid documentId = Guid.NewGuid();
            // A null text becomes an empty ActionParameter for both kinds of Text argument. UserId
            // comes from the preferences set in the constructor.
            LmoEventArguments defaultArguments = LmoEventLogger.Current.PrepareDefaultEventArguments(null, LmoAction.BlogLink, documentId);
            LmoEventArguments initArguments = LmoEventLogger.Current.PrepareInitEventArguments(null, LmoAction.Pinned, documentId, "init text");

            foreach (LmoEventArguments arguments in new[] { defaultArguments, initArguments })
            {
                Assert.Equal("", arguments.ActionParameter);
                Assert.Equal(LmoActionParameterType.Text, arguments.ActionType);
                Assert.Equal("user-7", arguments.UserId);
                Assert.Equal(documentId, arguments.DocumentId);
            }
            Assert.Equal(LmoAction.BlogLink, defaultArguments.ActionPerformed);
            Assert.Equal(LmoAction.Pinned, initArguments.ActionPerformed);
            Assert.Equal("init text", initArguments.EventText);
        }

        [Fact]
        public void CitationEventArgumentsCarryTheCitation()
        {
            Guid documentId = Guid.NewGuid();
            Uri caseUrl = new Uri("https://cases.example/case/12");
            Uri shepUrl = new Uri("https://cases.example/shep/12");

            // The int 3 is cast into the signal, and the URL string is parsed into a Uri. Both are
            // copied onto the arguments and their nested citation.
            LmoEventArguments arguments = LmoEventLogger.Current.PrepareCitationTypeEventArguments(3, "Case v. Case", caseUrl.ToString(), LmoAction.Pinned, documentId, "12 U.S. 34", shepUrl);

            Assert.Equal(caseUrl, arguments.Url);
            Assert.Equal((CitationSignal)3, arguments.Signal);
            Assert.Equal("Case v. Case", arguments.ActionParameter);
            Assert.Equal(LmoActionParameterType.Citation, arguments.ActionType);
            Assert.Equal(documentId, arguments.DocumentId);
            Assert.Equal("12 U.S. 34", arguments.Citation.CitationUniqueText);
            Assert.Equal("Case v. Case", arguments.Citation.CitationDisplayText);
            Assert.Equal(caseUrl, arguments.Citation.CitationPermaUrl);
            Assert.Equal(shepUrl, arguments.Citation.CitaionShepUrl);
            Assert.Equal((CitationSignal)3, arguments.Citation.Signal);
            // A relative URL string makes the Uri parse throw.
            Assert.Throws<UriFormatException>(() => LmoEventLogger.Current.PrepareCitationTypeEventArguments(3, "Case v. Case", "case/12", LmoAction.Pinned, documentId, "12 U.S. 34", shepUrl));
        }

        [Fact]
        public void HyperlinkEventArgumentsDependOnTheLink()
        {
            LmoEventArguments link = LmoEventLogger.Current.PreapreHyperlinkTypeEventArguemnts("Blog", "https://blog.example/post", LmoAction.Pinned, Guid.Empty);
            // A .png link is expected to become Text with the BlogLink action and no Url, even
            // though Pinned was passed.
            LmoEventArguments image = LmoEventLogger.Current.PreapreHyperlinkTypeEventArguemnts("Image", "https://blog.example/images/a.png", LmoAction.Pinned, Guid.Empty);
            // A null link is expected to become Text and to keep the action passed in.
            LmoEventArguments none = LmoEventLogger.Current.PreapreHyperlinkTypeEventArguemnts("None", null, LmoAction.Pinned, Guid.Empty);

            Assert.Equal(LmoActionParameterType.Hyperlink, link.ActionType);
            Assert.Equal(new Uri("https://blog.example/post"), link.Url);
            Assert.Equal("Blog", link.ActionParameter);
            Assert.Equal(LmoActionParameterType.Text, image.ActionType);
            Assert.Equal(LmoAction.BlogLink, image.ActionPerformed);
            Assert.Null(image.Url);
            Assert.Equal(LmoActionParameterType.Text, none.ActionType);
            Assert.Equal(LmoAction.Pinned, none.ActionPerformed);
            Assert.Null(none.Url);
        }

        [Fact]
        public void PinEventArgumentsFollowThePinnedCitationOrLink()
        {
            Guid pinId = Guid.NewGuid();
            // A citation with unique text makes the pin a citation event that carries the
            // citation's signal.
            LmoCitation citation = new LmoCitation { CitationUniqueText = "12 U.S. 34", CitationPermaUrl = new Uri("https://cases.example/case/12"), Signal = (CitationSignal)2 };
            PinnedItem citationPin = new PinnedItem { PinId = pinId.ToString(), NotesPreview = "notes", Citation = citation };
            // Whitespace-only unique text does not count as a citation, so this pin is expected to
            // become a Hyperlink event titled by the pin.
            PinnedItem linkPin = new PinnedItem { PinId = pinId.ToString(), NotesPreview = "notes", Title = "Post", Url = new Uri("https://blog.example/post"), Citation = new LmoCitation { CitationUniqueText = " " } };

            LmoEventArguments citationArguments = LmoEventLogger.Current.PreparePinEventArguments(citationPin, Guid.Empty);
            LmoEventArguments linkArguments = LmoEventLogger.Current.PreparePinEventArguments(linkPin, Guid.Empty);

            Assert.Equal(LmoActionParameterType.Citation, citationArguments.ActionType);
            Assert.Equal("12 U.S. 34", citationArguments.Citation.CitationUniqueText);
            Assert.Equal((CitationSignal)2, citationArguments.Signal);
            Assert.Equal(LmoActionParameterType.Hyperlink, linkArguments.ActionType);
            Assert.Equal("Post", linkArguments.ActionParameter);
            Assert.Equal(linkPin.Url, linkArguments.Url);
            foreach (LmoEventArguments arguments in new[] { citationArguments, linkArguments })
            {
                // The pin's string id is parsed into a Guid, and the notes preview becomes
                // PinNotes.
                Assert.Equal(pinId, arguments.PinId);
                Assert.Equal("notes", arguments.PinNotes);
                Assert.Equal(LmoAction.Pinned, arguments.ActionPerformed);
            }
            // A null pin throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => LmoEventLogger.Current.PreparePinEventArguments(null, Guid.Empty));
        }
    }
}
