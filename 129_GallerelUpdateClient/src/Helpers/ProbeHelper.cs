/*
 * Keeps one shared auto-discovery probe and a live list of the beacons it reports. The Instance
 * getter creates the probe on first use under a lock and restarts a 60-second timer on every read.
 * When the timer fires, the instance and its probe are disposed and dropped, so the next read
 * builds new ones. Probe events rewrite the beacon list in place through Synchronise, and Get
 * returns a snapshot of it; both lock the same list.
 */
using Gallerel.Libraries.Common.Network.AutoDiscovery;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;

namespace Gallerel.UpdateClient.Helpers
{
    public sealed class ProbeHelper : IDisposable
    {
        private static volatile ProbeHelper instance;
        private static object syncRoot = new Object();
        private readonly Probe probe;
        private readonly ObservableCollection<BeaconLocation> beaconsList = new ObservableCollection<BeaconLocation>();
        private static System.Timers.Timer aTimer;

        private ProbeHelper()
        {
            this.probe = new Probe($@"Gallerel Update");
            this.probe.BeaconsUpdated += ReplaceBeaconsList;
            this.probe.Start();
        }

        public static ProbeHelper Instance
        {

            get
            {
                // This is double-checked locking: the volatile field is read once without the
                // lock, then checked again inside the lock so that two first readers build only
                // one instance.
                ProbeHelper current = instance;
                if (current == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ProbeHelper();
                            aTimer = new System.Timers.Timer();
                            aTimer.Interval = 60000;
                            aTimer.Elapsed += OnTimedEvent;
                            aTimer.AutoReset = true;
                            aTimer.Enabled = true;
                            System.Threading.Thread.Sleep(50);
                        } 
                        current = instance;
                    }
                }
                // Restarting the timer on every read delays disposal until 60 seconds after the
                // most recent read.
                aTimer.Stop();
                aTimer.Start();
                return current;
            }
        }

        void ReplaceBeaconsList(IEnumerable<BeaconLocation> beacons)
        {
            // This runs on the probe's update event. It shares the lock on beaconsList with Get,
            // so Get never copies a half-applied update.
            lock (this.beaconsList)
            {
                this.beaconsList.Synchronise(beacons);
            }
        }

        /// <summary>
        /// After 60 seconds without an Instance read, the next read builds a new probe. The old
        /// probe is disposed here.
        /// </summary>
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            lock (syncRoot)
            {
                if (instance != null)
                {
                    instance.Dispose();
                }
                instance = null;
                aTimer.Stop();
            }
        }

        /// <summary>
        /// The beacons are copied under the lock into a new list, so later probe updates leave the
        /// caller's list unchanged; with no beacons, it returns an empty list.
        /// </summary>
        public List<BeaconLocation> Get()
        {
            lock (this.beaconsList)
            {
                if (this.beaconsList.Count > 0)
                {
                    BeaconLocation[] beacons = new BeaconLocation[this.beaconsList.Count];
                    this.beaconsList.CopyTo(beacons, 0);
                    return beacons.ToList();
                }
            }

            return new List<BeaconLocation>();
        }

        public void Stop()
        {
            this.probe.Dispose();
        }

        public void Dispose()
        {
            this.probe.Dispose();
        }
    }
    internal static class ProbeHelper2
    {
        public static void Synchronise<T>(this ObservableCollection<T> currentItems, IEnumerable<T> newItems)
        {
            // The loop walks newItems with i as the next output position. A new item is inserted
            // at i, and an item already present has the items between i and itself removed;
            // anything left past the end is then trimmed. For example, current [A,B,C] with new
            // [B,D] gives [B,D,C] and is then trimmed to [B,D].
            var i = 0;
            foreach (var newItem in newItems)
            {
                var index = currentItems.IndexOf(newItem);

                if (index == -1)
                {
                    currentItems.Insert(i, newItem);
                }
                else
                {
                    while (index > i)
                    {
                        currentItems.RemoveAt(i);
                        index--;
                    }
                }

                i++;
            }

            while (currentItems.Count > i)
                currentItems.RemoveAt(i);
        }
    }
}
