/*
 * Turns upcoming calendar events into launcher actions, using an XML cache file on local disk.
 * Each call that counts actions first updates the cache. If options changed, it queries every
 * configured calendar feed at once. Otherwise it starts a background thread for that and reads the
 * existing file straight away. A refresh queries each feed for the next fourteen days, flattens
 * the events into EventStruct values, sorts them by start time and writes them under a lock.
 * Loading reads the file under the same lock and rebuilds SourceList, so results from a background
 * refresh only appear on a later call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using FARRTunes;
using FARRTunes.Actions;
using Google.GData.Calendar;
using Google.GData.Client;

namespace FARRTunes.Lists
{
    class GoogleCalendar : ActionsList
    {
        /// <summary>
        /// A new thread is made for each background refresh, because a finished thread cannot be
        /// started again.
        /// </summary>
        private System.Threading.Thread RefreshThread = null;
        /// <summary>
        /// Serves only as the monitor object for lock, so writing and reading the cache file
        /// exclude each other within this instance.
        /// </summary>
        private System.Threading.ReaderWriterLock FileLock = new System.Threading.ReaderWriterLock();
        
        
        public GoogleCalendar(): base(Constants.BaseRegEx)
        {
            // The thread is created but not started. InitCache sees it as not running, starts a
            // fresh one and then loads whatever cache is already on disk.
            this.RefreshThread = new System.Threading.Thread(
                new System.Threading.ThreadStart(this.RefreshCacheInBackground)
            );
            
            this.InitCache();
        }
        
        public override int GetActionsCount(string KeyKeywords)
        {
            // Runs on every count, so each search may start a refresh and reloads SourceList from
            // the file before the base class counts.
            this.InitCache();
            
            //A first-time notice
            if ( global::FARRGoogleCalendar.CalendarHelper.Options.CalendarURIs.Count == 0 ) {
                // With no calendars configured nothing is fetched. The box shows on every call
                // until some are set, and counting still goes on.
                string Notice = "It looks like it is the first time you're using FARRGoogleCalendar. "
                + "Please configure the plugin before proceeding.";
                MessageBox.Show(Notice);
            }
            
            return base.GetActionsCount(KeyKeywords);
        }
        
        private void InitCache()
        {
            //Refresh cache on the background, go async with what we have
            //Everything will be refreshed after the thread has done.
            if ( global::FARRGoogleCalendar.OptionsForm.IsDataChanged ) {
                // Changed options are applied synchronously so the load below already sees the new
                // calendars, and any failure here reaches the caller.
                this.RefreshCache();
            }
            else if ( this.RefreshThread.ThreadState != ThreadState.Running ) {
                // Any state other than Running, such as Unstarted or Stopped, gets a new thread,
                // so a second background refresh is not started while one is running.
                this.RefreshThread = new System.Threading.Thread(
                    new System.Threading.ThreadStart(this.RefreshCacheInBackground)
                );
                this.RefreshThread.Start();
            }
            
            // Reads the file as it is now, so anything a just-started refresh writes shows up on a
            // later call.
            this.LoadFromCache();
        }
        
        /// <summary>
        /// On the worker thread an exception would end the launcher's process, so there it only
        /// ends the refresh.
        /// </summary>
        private void RefreshCacheInBackground()
        {
            try {
                this.RefreshCache();
            }
            catch (Exception) {
            }
        }
        
        private void RefreshCache()
        {
            List<EventStruct> FeedContents = new List<EventStruct>();
            
            foreach (CalendarURL Entry in global::FARRGoogleCalendar.CalendarHelper.Options.CalendarURIs) {
                EventQuery EventsQuery = new EventQuery();
                
                //http://code.google.com/apis/calendar/data/1.0/developers_guide_dotnet.html#ListingEvents
                EventsQuery.Uri = new Uri(Entry.Url);
                // The window runs from now to fourteen days ahead. A query at noon on a Monday
                // reaches noon two weeks later.
                EventsQuery.StartTime = System.DateTime.Now;
                EventsQuery.EndTime = System.DateTime.Now.AddDays(14);
                EventsQuery.SortOrder = Google.GData.Calendar.CalendarSortOrder.ascending;
                
                EventFeed Feed = global::FARRGoogleCalendar.CalendarHelper.Calendar.Query(EventsQuery);
                
                foreach (EventEntry Event in Feed.Entries) {
                    EventStruct CachedEvent = new EventStruct();
                    
                    // Only the first time span and the first link of each event are kept.
                    CachedEvent.StartTime = Event.Times[0].StartTime;
                    CachedEvent.EndTime   = Event.Times[0].EndTime;
                    CachedEvent.Title     = Event.Title.Text;
                    CachedEvent.URL       = Event.Links[0].HRef.Content;
                    
                    FeedContents.Add(CachedEvent);
                }
            }
            
            // Each feed arrives in ascending order on its own, but events merged from several
            // calendars must be sorted again.
            FeedContents.Sort(new Comparison<EventStruct>(this.CompareEvents));
            
            
            lock (this.FileLock) {
                // The file is overwritten whole, and the lock keeps LoadFromCache from reading it
                // mid-write.
                TextWriter tw = new StreamWriter( Constants.GetLocalPath(Constants.CacheFile) );
                XmlSerializer XS = new XmlSerializer( FeedContents.GetType() );
                
                XS.Serialize(tw, FeedContents);
                tw.Close();
            }
        }
        
        private void LoadFromCache()
        {
            string Path = Constants.GetLocalPath(Constants.CacheFile);
            
            // With no cache file yet, SourceList keeps whatever it held before.
            if ( File.Exists(Path) )
            {
                List<EventStruct> Contents = new List<EventStruct>();
                
                try {
                    lock (this.FileLock) {
                        using (TextReader tr = new StreamReader(Path)) {
                            XmlSerializer XS = new XmlSerializer( Contents.GetType() );
                            Contents = (List<EventStruct>) XS.Deserialize(tr);
                        }
                    }
                }
                catch (Exception e) {
                    // Any read or parse failure becomes one exception that carries the path and
                    // keeps the original as its inner exception.
                    throw new Exception(
                        "Unable to load cache file, corruption suspected: " + Path, e
                    );
                }
                
                // Cleared only after a successful read, so a failed load leaves the previous
                // actions in place.
                this.SourceList.Clear();
                
                foreach (EventStruct Entry in Contents) {
                    this.SourceList.Add(new FARRTunes.Actions.GoogleCalendarEvent(Entry));
                }
            }
        }

        /// <summary>
        /// Orders by start time alone. An event at 09:00 against one at 10:00 gives -1. Equal
        /// starts give 0, and List.Sort is not stable, so their order may change.
        /// </summary>
        private int CompareEvents(EventStruct X, EventStruct Y)
        {
            if (X.StartTime > Y.StartTime) {
                return 1;
            } else if (X.StartTime < Y.StartTime) {
                return -1;
            } else {
                return 0;
            }
        }
    }
    
    /// <summary>
    /// XmlSerializer writes and reads these public fields. If a field is renamed, older cache files
    /// load with that field left at its default.
    /// </summary>
    [Serializable()]
    public struct EventStruct
    {
        public DateTime StartTime;
        public DateTime EndTime;
        public string Title;
        public string URL;
    }
}
