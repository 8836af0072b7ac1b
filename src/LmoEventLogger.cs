using System;
using Telbeno.Lmo.Common;
using System.Collections.ObjectModel;
using System.Timers;
using Telbeno.Lmo.Helper;
using Telbeno.Lmo.Services;

namespace Telbeno.Lmo.EventsManager
{
    /// <summary>
    /// This class is supposed to act as a facade for all lmo event logging
    /// It will redirect the logging calls to appropiate logger and then action wil be performed
    /// This class supposed to be singleton.
    /// </summary>
    public class LmoEventLogger
    {
        private static LmoEventLogger _currentInstance;
        private static Collection<LmoEvent> _eventQueue = new Collection<LmoEvent>();
        private static Timer _eventFlushTimer = new Timer();
        private static readonly object _currentInstanceLock = new object();

        public static int FlushInterval
        {
            get{
                // Falls back to 30 seconds when the setting is missing, empty or not a whole
                // number. A parsed value of zero or below is returned as is, and the timer rejects
                // such an interval.
                string s = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("EventsFlushTimer");
                int flushInterval= 30;
                if(!string.IsNullOrEmpty(s))
                {
                    if (int.TryParse(s, out flushInterval))
                    {
                        return flushInterval;
                    }
                    else
                    {
                        return 30;
                    }
                }
                else
                {
                    return 30;
                }
            }
        }
        
        
        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <value>The current.</value>
        public static LmoEventLogger Current
        {
            get
            {
                // The lock lets only one thread create the instance and call StartTimer, so the
                // one shared timer gets a single Elapsed handler.
                lock (_currentInstanceLock)
                {
                    if(_currentInstance==null)
                    {
                        // All state is static, so the instance only gates the one-time timer start;
                        // the first access to Current is what begins periodic flushing.
                        _currentInstance = new LmoEventLogger();
                        StartTimer();
                        InitPin();
                    }
                    return _currentInstance;
                }
            }
        }
       
        /// <summary>
        /// Inits the pin.
        /// </summary>
        private static void InitPin()
        {
        }
        /// <summary>
        /// Starts the timer.
        /// </summary>
        private static void StartTimer() {
            // FlushInterval is read as seconds, so a configured 45 gives 45000 ms. It is read once
            // here, so later configuration changes take effect only in a new process.
            _eventFlushTimer.Interval = new TimeSpan(0, 0, FlushInterval).TotalMilliseconds;
            _eventFlushTimer.Elapsed += new ElapsedEventHandler(EventFlushTimer_Elapsed); 
            // start the timer
           _eventFlushTimer.Start();
        }

        /// <summary>
        /// Handles the Elapsed event of the event flush timer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        
        static void EventFlushTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            /// if user disabled the events marked tracing then we will clear the event collection and return.
            /// I am not keeping any global variable to reduce the garbage in the memory
            if (Preferences.Current.IsEventLogDisabled)
            {
                // Turning event logging off drops everything still queued, so events recorded
                // before the switch are discarded instead of sent.
                lock (_eventQueue)
                {
                    _eventQueue.Clear();
                }
                return;
            }
            if(_eventQueue.Count==0)
            {
                return;
            }

            // Runs on a thread-pool thread because System.Timers.Timer raises Elapsed there, so it
            // can overlap with InsertEvent on another thread; the flush takes the same lock.
            InsertEventsToUserStoratge();
        }

        /// <summary>
        /// Inserts the events to user storatge.
        /// </summary>
        public static void InsertEventsToUserStoratge()
        {
            try
            {
                NetworkUserStorageAreaService userStorageEventService = NetworkUserStorageAreaService.Current;
                // The lock keeps InsertEvent from adding between the insert and the clear, so no
                // event is cleared unsent.
                lock (_eventQueue)
                {
                    // The collection handed over is the same object that is cleared on the next line,
                    // not a copy, so whatever the asynchronous insert reads after this point sees
                    // fewer or no events.
                    userStorageEventService.InsertEventsAsync(_eventQueue, Guid.Empty);
                    // Clearing happens only if getting the service and starting the insert did not
                    // throw; on an exception the queue is kept and retried on the next tick.
                    _eventQueue.Clear();
                }

            }
            catch (Exception)
            {
                // Dont stress yourself, even if this event logging fails
                // our actual action is performed without having event logging.
                // In this case. network disabled or network storage unavailability might be the reason
            }
        }

        /// <summary>
        /// This method will be called by all other helper methods
        /// </summary>
        /// <param name="EventId">Event id to be logged.</param>
        /// <param name="ParentEventId">Parent event id.</param>
        /// <param name="Arguments">The arguments.</param>
        public bool InsertEvent(Guid EventId,Guid ParentEventId,LmoEventArguments Arguments)
        {
            // lets keep this thing safe 
            try
            {
                // This exception is caught below, so a null argument is reported only as a false
                // return and never reaches the caller.
                if(Arguments==null)
                {
                    throw new ArgumentNullException("Arguments");
                }
                // Checked on every insert so nothing is queued while logging is off; the timer
                // tick separately clears anything queued before it was turned off.
                if (Preferences.Current.IsEventLogDisabled)
                    return false;
                /// create the event
                LmoEvent evt = new LmoEvent();
                evt.EventId = EventId;
                evt.ParentEventId = ParentEventId;
                evt.Arguments = Arguments;
                // The parent id is stored on both the event and its arguments, so the arguments
                // carry it even when handled apart from the event.
                evt.Arguments.ParentEventId = ParentEventId;
                /// add the LMO event to collection
                
                lock (_eventQueue)
                {
                    // The flush and the clear take this lock too.
                    _eventQueue.Add(evt);
                }
                /// return true after event insertion
                return true;
            }
            catch (Exception)
            {
                // we will be silently ignoring the error in this case.. Just because there is no need
                // of wasting out time here on event insertion
                return false;
            }
            
        }


        /// <summary>
        /// This method is to be called for insertion from EventManager based on on going action performed
        /// </summary>
        /// <param name="ActionParameter"> Action parameter for the event to be logged</param>
        /// <param name="action">LMO  Action</param>
        /// <param name="documentId">The document id.</param>
        /// <returns>Lmo Event Arguments</returns>
        public LmoEventArguments PrepareDefaultEventArguments(string ActionParameter, LmoAction action, Guid documentId)
        {
            LmoEventArguments args = new LmoEventArguments();
            // Null becomes an empty string so ActionParameter is never null for text events.
            if (ActionParameter == null)
                ActionParameter = string.Empty;
            args.ActionParameter = ActionParameter;
            args.ActionPerformed = action;
            args.ActionType = LmoActionParameterType.Text;
            // Local time, not UTC, is recorded for the event.
            args.EventDateTime = System.DateTime.Now;
            args.EventTag = LmoEventTag.None;
            args.UserId = Preferences.Current.CurrentTelbenoUserId;
            args.DocumentId = documentId;
            return args;
        }

        /// <summary>
        /// This method is primarily used in case of init events because they are E1 HAT level events which does not require any complicated handling
        /// </summary>
        /// <param name="ActionParameter">The action parameter.</param>
        /// <param name="action">The action.</param>
        /// <param name="documentId">The document id.</param>
        /// <param name="eventText">The event text.</param>
        /// <returns></returns>
        public LmoEventArguments PrepareInitEventArguments(string ActionParameter, LmoAction action, Guid documentId, string eventText)
        {
            LmoEventArguments args = new LmoEventArguments();
            if (ActionParameter == null)
                ActionParameter = string.Empty;
            args.ActionParameter = ActionParameter;
            args.ActionPerformed = action;
            args.ActionType = LmoActionParameterType.Text;
            args.EventDateTime = System.DateTime.Now;
            args.EventTag = LmoEventTag.None;
            args.UserId = Preferences.Current.CurrentTelbenoUserId;
            args.DocumentId = documentId;
            args.EventText = eventText;
            return args;
        }

        /// <summary>
        /// Prepares the citation event arguments.
        /// </summary>
        /// <param name="SignalId">The signal id.</param>
        /// <param name="caseTitle">The case title.</param>
        /// <param name="caseUrl">The case URL.</param>
        /// <param name="actionPerformed">The action performed.</param>
        /// <param name="docId">The document id.</param>
        /// <param name="citationUniqetext">The citation uniqetext.</param>
        /// <param name="citationShepUrl">The citation shep URL.</param>
        /// <returns>Lmo event argument</returns>
        public LmoEventArguments PrepareCitationTypeEventArguments(int SignalId, string caseTitle, string caseUrl, LmoAction actionPerformed, Guid docId,string citationUniqetext,Uri citationShepUrl)
        {
            LmoEventArguments args = new LmoEventArguments();
            args.Citation = new LmoCitation();
            // Throws if caseUrl is null or not an absolute URI; nothing here catches it, so the
            // caller sees the exception.
            args.Url = new Uri(caseUrl);
            args.ActionPerformed = actionPerformed;
            // The int is cast to the enum without range checking, so an undefined SignalId is
            // stored as that raw number.
            args.Signal = (CitationSignal)SignalId;
            args.Citation.CitationUniqueText = citationUniqetext;
            args.Citation.CitationDisplayText = caseTitle;
            args.Citation.CitationPermaUrl = new Uri(caseUrl);
            args.Citation.Signal = (CitationSignal)SignalId;
            // The case title does double duty as the display text and the action parameter.
            args.ActionParameter = caseTitle;
            args.ActionType = LmoActionParameterType.Citation;
            args.EventDateTime = System.DateTime.Now;
            args.EventTag = LmoEventTag.None;
            args.DocumentId = docId;
            args.Citation.CitaionShepUrl = citationShepUrl;

            return args;
        }

        /// <summary>
        /// Prepares the pin event arguments.
        /// </summary>
        /// <param name="item">The pinned item.</param>
        /// <param name="docId">Documnet Id</param>
        /// <returns>LmoEvent Argument</returns>
        public LmoEventArguments PreparePinEventArguments(PinnedItem item, Guid docId)
        {
            if(item==null)
            {
                throw new ArgumentNullException("item");
            }
            LmoEventArguments arguments = null;
            // A citation whose unique text is null, empty or only whitespace is logged as a
            // hyperlink pin instead.
            if (item.Citation == null || string.IsNullOrEmpty(item.Citation.CitationUniqueText) || string.IsNullOrEmpty(item.Citation.CitationUniqueText.Trim()))
            {
                // item.Url must be non-null here, or ToString throws before the hyperlink method
                // is reached.
                arguments = PreapreHyperlinkTypeEventArguemnts(item.Title, item.Url.ToString(), LmoAction.Pinned, docId);
                // Forced to Hyperlink even when the hyperlink method chose Text, as it does for
                // image URLs.
                arguments.ActionType = LmoActionParameterType.Hyperlink;
            }
            else // citation based event logging required
            {
                // The citation's unique text is passed as both the title and the unique text, so
                // the display text equals the unique text.
                arguments = PrepareCitationTypeEventArguments((int)item.Citation.Signal, item.Citation.CitationUniqueText, item.Citation.CitationPermaUrl.ToString(), LmoAction.Pinned, docId, item.Citation.CitationUniqueText,item.Citation.CitaionShepUrl);
                arguments.ActionType = LmoActionParameterType.Citation;
            }
            /// pin id notes text assignemnt here
            arguments.PinId = Guid.Parse(item.PinId);
            arguments.PinNotes = item.NotesPreview;
            return arguments;
        }


        /// <summary>
        /// Preapres the hyperlink type event arguemnts.
        /// </summary>
        /// <param name="displayText">The display text.</param>
        /// <param name="hyperlink">The hyperlink.</param>
        /// <param name="action">The action.</param>
        /// <param name="documentId">The document id.</param>
        /// <returns>Lmo Event Argument</returns>
        public LmoEventArguments PreapreHyperlinkTypeEventArguemnts(string displayText, string hyperlink, LmoAction action, Guid documentId)
        {
            LmoEventArguments args = new LmoEventArguments();
            // Any link with "/images/" in it is recorded as a BlogLink text event with no URL,
            // whatever action the caller passed.
            if (hyperlink != null && hyperlink.Contains("/images/"))
            {
                /// In case of image URL lets ignore this
                /// WE are thinking of ignoring this for now as of now..Click through of 65% of the total requests are due to img URL
                /// so, to save time on server we will be ignoring it.
                /// Later when we decide we can populate this event argument.
                /// URl will be null so that event is treated as an valid non-hyperlink event
                args.ActionType = LmoActionParameterType.Text;
                args.Url = null;
                args.ActionPerformed = LmoAction.BlogLink;
            }
            else if (hyperlink == null)
            {
                args.ActionType = LmoActionParameterType.Text;
                args.Url = null;
                args.ActionPerformed = action; 
            }
            else
            {
                // A non-null hyperlink that is not an absolute URI makes this throw to the caller.
                args.Url = new Uri(hyperlink);
                args.ActionType = LmoActionParameterType.Hyperlink;
                args.ActionPerformed = action;
            }
            // Null display text is kept as null here, unlike the text preparers, which substitute
            // an empty string.
            args.ActionParameter = displayText;
            args.EventDateTime = System.DateTime.Now;
            args.EventTag = LmoEventTag.None;
            args.DocumentId = documentId;
            return args;
        }

    }
}
