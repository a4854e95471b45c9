/*
 * Polls one DataPower device over SNMP on each run and writes the readings to the monitoring
 * database through the data-access classes. Run first reads firmware data and, from it, inserts or
 * updates the device row, because that row's id is needed by all later readings. It then reads
 * system usage, filesystem and memory status, and, unless turned off in settings, the per-object
 * status table. Each reading is fetched either with a v1/v2 subtree walk or a v3 GetNext loop,
 * depending on the configured SNMP version, and is bounded by a three-minute timeout. Three
 * counters, kept between runs, decide when an old usage, disk or memory row is removed after
 * repeated failures.
 */
namespace Gallerel.MonitoringAgent.DataPower.WorkerItems
{
    using Gallerel.MonitoringAgent.DataPower.DAL.Data;
    using Gallerel.MonitoringAgent.DataPower.Models;
    using Gallerel.MonitoringAgent.DataPower.Models.Data;
    using Gallerel.MonitoringAgent.DataPower.Models.Settings;

    using Gallerel.Libraries.Common.Generic;
    using Gallerel.Libraries.Service.Contracts;
    using Gallerel.Libraries.Service.WorkItems.Base;

    using log4net;

    using System;
    using System.Linq;
    using System.Net;
    using Lextm.SharpSnmpLib;
    using System.Data;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using Lextm.SharpSnmpLib.Security;
    using Lextm.SharpSnmpLib.Messaging;
    using System.Collections.Generic;
    using Gallerel.MonitoringAgent.DataPower.Connectors;

    /// <summary>
    /// One instance serves one configured device, and the base WorkItem calls Run on each interval,
    /// so the fields below keep their values from one run to the next.
    /// </summary>
    public class RequestWorkerItem : WorkItem
    {
        private ILog _log;
        private ExtendedServiceSettings _settings;
        private Models.Settings.DataPowerSnmp _self;

        private DateTimeOffset lastUpdatedWorkflows = DateTimeOffset.MinValue;

        // Used for Disk, Memory and CPU status - if in error - then remove old status
        // 6 failes in a row is the limit
        int cpuFailCount = 0;
        /// <summary>
        /// Each counter goes back to 0 after a reading is stored and goes up by one after an empty
        /// walk or an exception. The finally blocks delete on the sixth failure in a row (count 6
        /// &gt; 5), and again on every failed run after that, until a run succeeds.
        /// </summary>
        int memoryFailCount = 0;
        int diskFailCount = 0;

        #region Constructors

        /// <summary>
        /// Takes the device's SNMP settings and a requester id that names both the logger and the
        /// work item. It also looks up the device row by name so that a device already in the
        /// database keeps its id. If no row is found, DataPowerId is left as it is, and the first
        /// successful firmware read inserts the row.
        /// </summary>
        internal RequestWorkerItem(Models.Settings.DataPowerSnmp dataPowerSnmp, double interval, string currentUser, ref IServiceSettings settings, int requesterId)
            : base(interval, currentUser, ref settings, null)
        {
            _log = LogManager.GetLogger(
                string.Format(
                    "Gallerel Monitoring Agent - DataPower (RequestWorkerItem {0})", requesterId));

            WorkItemName = string.Format("RequestWorkerItem({0})", requesterId);

            // The settings must be an ExtendedServiceSettings, since the connection string and the
            // flags come from it; any other type makes the cast throw.
            this._settings = (ExtendedServiceSettings)settings;
            this._self = dataPowerSnmp;

            DataPowerDataAccess dataPowerDataAccess = new DataPowerDataAccess(this._settings.MonitorAgentConnectionString);
            // Matching is done by device name only, so two configured devices that share a name
            // resolve to the same row id.
            DbDataPower dp = dataPowerDataAccess.SelectByName(this._self.Name);
            if (dp != null)
            {
                this._self.DataPowerId = dp.DataPowerId;
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// The stopwatch is never reset, so every debug line shows the time since the run started,
        /// not the length of one step.
        /// </summary>
        protected override void Run()
        {
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            if (this._settings.EnableDebugOutput)
            {
                _log.DebugFormat("Start ConnectionTestAndDataPowerInformation {0} ms", stopwatch.ElapsedMilliseconds);
            }
            // This step must come first: when the device had no row, it is the only place where
            // DataPowerId gets set, and the status steps below need that id.
            ConnectionTestAndDataPowerInformation();

            // Read statuses only if dp is connected
            if (_self.DataPowerId.HasValue)
            {
                if (this._settings.EnableDebugOutput)
                {
                    _log.DebugFormat("End ConnectionTestAndDataPowerInformation / Start DoSystemUsage {0} ms", stopwatch.ElapsedMilliseconds);
                }
                DoSystemUsage();
                if (this._settings.EnableDebugOutput)
                {
                    _log.DebugFormat("End DoSystemUsage / Start DoFilesystemStatus {0} ms", stopwatch.ElapsedMilliseconds);
                }
                DoFilesystemStatus();
                if (this._settings.EnableDebugOutput)
                {
                    _log.DebugFormat("End DoFilesystemStatus / Start DoMemoryStatus {0} ms", stopwatch.ElapsedMilliseconds);
                }
                DoMemoryStatus();
                if (this._settings.EnableDebugOutput)
                {
                    _log.DebugFormat("End DoMemoryStatus {0} ms", stopwatch.ElapsedMilliseconds);
                }
                // Unlike the three steps above, DoObjectStatus has no try/catch of its own, so an
                // SNMP or database error there leaves Run.
                if (!this._settings.SkipObjectStatus)
                {
                    if (this._settings.EnableDebugOutput)
                    {
                        _log.DebugFormat("Start DoObjectStatus {0} ms", stopwatch.ElapsedMilliseconds);
                    }
                    DoObjectStatus();
                    if (this._settings.EnableDebugOutput)
                    {
                        _log.DebugFormat("End DoObjectStatus {0} ms", stopwatch.ElapsedMilliseconds);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the firmware group, collects serial, version, build and build date into one
        /// object, then updates the device row or inserts it and stores the new id. An empty walk
        /// writes nothing. Errors, including a timeout, are only logged, so a device whose id came
        /// from the constructor is still polled for status afterwards.
        /// </summary>
        private void ConnectionTestAndDataPowerInformation()
        {
            try
            {
                List<Variable> list;
                if (_self.SnmpVersion == VersionCode.V3)
                {
                    list = GetObjectStatusV3(DpStatusFirmwareVersion2.OID).Result;
                }
                else
                {
                    list = GetObjectStatus(DpStatusFirmwareVersion2.OID);
                }

                // With no variables back there is no write, so a device unknown to the database
                // stays without an id, and Run skips its status reads this time.
                if (list.Count > 0)
                {
                    DpStatusFirmwareVersion2 dpStatusFirmwareVersion = new DpStatusFirmwareVersion2();

                    // Every returned id is cut to the string length of one column OID and then
                    // compared against each column. This works only if all columns in the group
                    // have OID strings of the same length; for example, a column OID followed by
                    // ".0" or ".1" is cut back to that column OID.
                    int prefixLength = DpStatusFirmwareVersion2.OID_Serial.ToString().Length;
                    foreach (var item in list)
                    {
                        // An id shorter than prefixLength makes Substring throw, and the catch
                        // below logs it.
                        ObjectIdentifier oid = new ObjectIdentifier(item.Id.ToString().Substring(0, prefixLength));
                        if (DpStatusFirmwareVersion2.OID_Serial == oid)
                        {
                            if (dpStatusFirmwareVersion.Serial == null)
                            {
                                // 4.2.0.2 is returning more than one serial number - chose the first one (at the time of writing 4.2.0.2 returns wrong dataserial number).
                                dpStatusFirmwareVersion.Serial = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                            }
                        }
                        else if (DpStatusFirmwareVersion2.OID_Version == oid)
                        {
                            dpStatusFirmwareVersion.Version = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                        }
                        else if (DpStatusFirmwareVersion2.OID_Build == oid)
                        {
                            dpStatusFirmwareVersion.Build = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                        }
                        else if (DpStatusFirmwareVersion2.OID_BuildDate == oid)
                        {
                            DateTime temp;
                            // When the text does not parse as a date, BuildDate keeps its default
                            // value and the rest of the record is still saved.
                            if (DateTime.TryParse(((OctetString)item.Data).ToString((item.Data as OctetString).Encoding), out temp))
                            {
                                dpStatusFirmwareVersion.BuildDate = temp;
                            }
                        }
                    }

                    DataPowerDataAccess dataPowerDataAccess = new DataPowerDataAccess(this._settings.MonitorAgentConnectionString);

                    // Update or create?
                    if (this._self.DataPowerId.HasValue)
                    {
                        dataPowerDataAccess.Update(this._self.DataPowerId.Value, dpStatusFirmwareVersion, this._self.Name);
                    }
                    else
                    {
                        // Insert returns the new row, and its id is kept on _self, so later runs
                        // take the update branch.
                        DbDataPower dbDataPower = dataPowerDataAccess.Insert(dpStatusFirmwareVersion, this._self.Name, DateTimeOffset.UtcNow);
                        this._self.DataPowerId = dbDataPower.DataPowerId;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged without being rethrown, so one unreachable device does
                // not stop the work item.
                _log.Error("Could not get DataPower information", ex);
            }
        }

        /// <summary>
        /// Reads interval, load and work list into one record and inserts it for this device. Each
        /// call adds a new row rather than replacing one. An empty walk or any error counts as a
        /// failure for the CPU counter.
        /// </summary>
        private void DoSystemUsage()
        {
            try
            {
                List<Variable> list;

                if (_self.SnmpVersion == VersionCode.V3)
                {
                    list = GetObjectStatusV3(DpStatusSystemUsage.OID).Result;
                }
                else
                {
                    list = GetObjectStatus(DpStatusSystemUsage.OID);
                }

                // The DataPowerId.Value read inside this block is safe only because Run calls this
                // method when the id is set.
                if (list.Count > 0)
                {
                    DpStatusSystemUsage dpStatusSystemUsage = new DpStatusSystemUsage()
                    {
                        DataPowerId = this._self.DataPowerId.Value,
                    };

                    int prefixLength = DpStatusSystemUsage.OID_Load.ToString().Length;
                    foreach (var item in list)
                    {
                        ObjectIdentifier oid = new ObjectIdentifier(item.Id.ToString().Substring(0, prefixLength));
                        if (DpStatusSystemUsage.OID_Interval == oid)
                        {
                            dpStatusSystemUsage.Interval = ((Integer32)item.Data).ToInt32();
                        }
                        else if (DpStatusSystemUsage.OID_Load == oid)
                        {
                            dpStatusSystemUsage.Load = (int)((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusSystemUsage.OID_WorkList == oid)
                        {
                            dpStatusSystemUsage.WorkList = (int)((Gauge32)item.Data).ToUInt32();
                        }
                    }

                    SystemUsageDataAccess systemUsageDataAccess = new SystemUsageDataAccess(this._settings.MonitorAgentConnectionString);

                    systemUsageDataAccess.Insert(dpStatusSystemUsage);
                    this.cpuFailCount = 0;
                }
                else
                {
                    this.cpuFailCount++;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not get CPU information", ex);
                this.cpuFailCount++;
            }
            finally
            {
                // If i tried 6 times and none are successfull then delete information.
                if (this.cpuFailCount > 5)
                {
                    // Remove Status - if exists
                    SystemUsageDataAccess systemUsageDataAccess = new SystemUsageDataAccess(this._settings.MonitorAgentConnectionString);
                    // The finally block runs after both success and failure. Because of the count
                    // check, the delete happens only once six failures in a row have been counted.
                    systemUsageDataAccess.Delete(this._self.DataPowerId.Value);
                }
            }
        }

        /// <summary>
        /// Works the same way as DoSystemUsage, but reads eight memory gauges, matched on the
        /// length of the usage column OID, and uses the memory counter. Gauges are kept as unsigned
        /// values, so no sign conversion happens here.
        /// </summary>
        private void DoMemoryStatus()
        {
            try
            {
                List<Variable> list;
                if (_self.SnmpVersion == VersionCode.V3)
                {
                    list = GetObjectStatusV3(DpStatusMemoryStatus.OID).Result;
                }
                else
                {
                    list = GetObjectStatus(DpStatusMemoryStatus.OID);
                }

                if (list.Count > 0)
                {
                    DpStatusMemoryStatus dpStatusMemoryStatus = new DpStatusMemoryStatus()
                    {
                        DataPowerId = this._self.DataPowerId.Value,
                    };

                    int prefixLength = DpStatusMemoryStatus.OID_Usage.ToString().Length;
                    foreach (var item in list)
                    {
                        ObjectIdentifier oid = new ObjectIdentifier(item.Id.ToString().Substring(0, prefixLength));
                        if (DpStatusMemoryStatus.OID_Usage == oid)
                        {
                            dpStatusMemoryStatus.Usage = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_TotalMemory == oid)
                        {
                            dpStatusMemoryStatus.TotalMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_UsedMemory == oid)
                        {
                            dpStatusMemoryStatus.UsedMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_FreeMemory == oid)
                        {
                            dpStatusMemoryStatus.FreeMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_ReqMemory == oid)
                        {
                            dpStatusMemoryStatus.ReqMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_StatusHoldMemory == oid)
                        {
                            dpStatusMemoryStatus.StatusHoldMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_ReservedMemory == oid)
                        {
                            dpStatusMemoryStatus.ReservedMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusMemoryStatus.OID_InstalledMemory == oid)
                        {
                            dpStatusMemoryStatus.InstalledMemory = ((Gauge32)item.Data).ToUInt32();
                        }
                    }

                    MemoryStatusDataAccess memoryStatusDataAccess = new MemoryStatusDataAccess(this._settings.MonitorAgentConnectionString);
                    memoryStatusDataAccess.Insert(dpStatusMemoryStatus);
                    this.memoryFailCount = 0;
                }
                else
                {
                    this.memoryFailCount++;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not get Memory information", ex);
                this.memoryFailCount++;
            }
            finally
            {
                // If i tried 6 times and none are successfull then delete information.
                if (this.memoryFailCount > 5)
                {
                    // Remove Status - if exists
                    MemoryStatusDataAccess memoryStatusDataAccess = new MemoryStatusDataAccess(this._settings.MonitorAgentConnectionString);
                    memoryStatusDataAccess.Delete(this._self.DataPowerId.Value);
                }
            }
        }

        /// <summary>
        /// Works the same way as DoMemoryStatus, but reads the free and total sizes of the
        /// encrypted, internal and temporary filesystems. Success and failure are tracked by the
        /// disk counter.
        /// </summary>
        private void DoFilesystemStatus()
        {
            try
            {
                List<Variable> list;
                if (_self.SnmpVersion == VersionCode.V3)
                {
                    list = GetObjectStatusV3(DpStatusFilesystemStatus.OID).Result;
                }
                else
                {
                    list = GetObjectStatus(DpStatusFilesystemStatus.OID);
                }

                if (list.Count > 0)
                {
                    DpStatusFilesystemStatus dpStatusFilesystemStatus = new DpStatusFilesystemStatus()
                    {
                        DataPowerId = this._self.DataPowerId.Value,
                    };

                    int prefixLength = DpStatusFilesystemStatus.OID_FreeEncrypted.ToString().Length;
                    foreach (var item in list)
                    {
                        ObjectIdentifier oid = new ObjectIdentifier(item.Id.ToString().Substring(0, prefixLength));
                        if (DpStatusFilesystemStatus.OID_FreeEncrypted == oid)
                        {
                            dpStatusFilesystemStatus.FreeEncrypted = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusFilesystemStatus.OID_FreeInternal == oid)
                        {
                            dpStatusFilesystemStatus.FreeInternal = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusFilesystemStatus.OID_FreeTemporary == oid)
                        {
                            dpStatusFilesystemStatus.FreeTemporary = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusFilesystemStatus.OID_TotalEncrypted == oid)
                        {
                            dpStatusFilesystemStatus.TotalEncrypted = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusFilesystemStatus.OID_TotalInternal == oid)
                        {
                            dpStatusFilesystemStatus.TotalInternal = ((Gauge32)item.Data).ToUInt32();
                        }
                        else if (DpStatusFilesystemStatus.OID_TotalTemporary == oid)
                        {
                            dpStatusFilesystemStatus.TotalTemporary = ((Gauge32)item.Data).ToUInt32();
                        }
                    }

                    FilesystemStatusDataAccess filesystemStatusDataAccess = new FilesystemStatusDataAccess(this._settings.MonitorAgentConnectionString);
                    filesystemStatusDataAccess.Insert(dpStatusFilesystemStatus);
                    this.diskFailCount = 0;
                }
                else
                {
                    this.diskFailCount++;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Could not get Disk information", ex);
                this.diskFailCount++;
            }
            finally
            {
                // If i tried 6 times and none are successfull then delete information.
                if (this.diskFailCount > 5)
                {
                    // Remove Status - if exists
                    FilesystemStatusDataAccess filesystemStatusDataAccess = new FilesystemStatusDataAccess(this._settings.MonitorAgentConnectionString);
                    filesystemStatusDataAccess.Delete(this._self.DataPowerId.Value);
                }
            }
        }

        /// <summary>
        /// Turns the object status table into one record per table instance. It then brings the
        /// database in line with it: new or changed rows are bulk-inserted, and stored rows whose
        /// instance is gone are deleted. An empty walk therefore deletes every stored object status
        /// for this device.
        /// </summary>
        private void DoObjectStatus()
        {
            List<Variable> list;
            if (_self.SnmpVersion == VersionCode.V3)
            {
                list = GetObjectStatusV3(DpObjectStatus.OID).Result;
            }
            else
            {
                list = GetObjectStatus(DpObjectStatus.OID);
            }

            Dictionary<string, DpObjectStatus> objectStatusDictionary = new Dictionary<string, DpObjectStatus>();
            int prefixLength = dpStatusObjectStatusEntries.OID_dpStatusObjectStatusClass.ToString().Length;
            foreach (var item in list)
            {
                // The column part of the id picks the field to set, and the rest is the row
                // instance. For example, a column OID followed by ".7.3" gives the instance "7.3",
                // because the +1 skips the separating dot.
                ObjectIdentifier oid = new ObjectIdentifier(item.Id.ToString().Substring(0, prefixLength));
                string instance = item.Id.ToString().Substring(prefixLength + 1);

                // A row's columns come in as separate variables, so the record is created by
                // whichever column is seen first and filled in by the others. New records always
                // get Domain "default" and Node null, and the comparison below uses these same
                // values.
                if (!objectStatusDictionary.ContainsKey(instance))
                {
                    objectStatusDictionary.Add(
                        instance, 
                        new DpObjectStatus()
                        { 
                            DataPowerId = this._self.DataPowerId.Value, 
                            Instance = instance,
                            Domain = "default",
                            Node = null
                        });
                }

                if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusClass == oid)
                {
                    objectStatusDictionary[instance].Class = (DpStatusObjectStatusClass)((Integer32)item.Data).ToInt32();
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusOpState == oid)
                {
                    objectStatusDictionary[instance].OpState = (DpStatusObjectStatusOpState)((Integer32)item.Data).ToInt32();
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusAdminState == oid)
                {
                    objectStatusDictionary[instance].AdminState = (DpStatusObjectStatusAdminState)((Integer32)item.Data).ToInt32();
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusName == oid)
                {
                    objectStatusDictionary[instance].Name = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                    // When the name is null, every variable from the walk is written to the
                    // warning, so the log entry grows with the size of the table.
                    if (objectStatusDictionary[instance].Name == null)
                    {
                        string foundVariables = "Could not find any name/name is null for: ";
                        foreach (var variable in list)
                        {
                            foundVariables = foundVariables + variable.ToString() + "\r\n";
                        }
                        _log.Warn(foundVariables);
                    }
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusEventCode == oid)
                {
                    objectStatusDictionary[instance].EventCode = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusErrorCode == oid)
                {
                    objectStatusDictionary[instance].ErrorCode = ((OctetString)item.Data).ToString((item.Data as OctetString).Encoding);
                }
                else if (dpStatusObjectStatusEntries.OID_dpStatusObjectStatusConfigState == oid)
                {
                    objectStatusDictionary[instance].ConfigState = (DpObjectStatusConfigState)((Integer32)item.Data).ToInt32();
                }
            }

            ObjectStatusDataAccess objectStatusDataAccess = new ObjectStatusDataAccess(_settings.MonitorAgentConnectionString);
            // The DataTable comes from the data-access class so that its columns fit what
            // BulkInsert expects.
            DataTable dt = ObjectStatusDataAccess.CreateObjectStatusTableType();

            // Stored rows are loaded once and matched by Instance, not by the database id, since
            // the device reports only instances.
            List<DpObjectStatus> existing = objectStatusDataAccess.SelectAll(this._self.DataPowerId.Value);
            foreach (var item in objectStatusDictionary)
            {
                // This is a linear search for each polled instance, so the cost grows with the
                // number of stored rows times the number of polled rows.
                DpObjectStatus temp = existing.FirstOrDefault(w => w.Instance == item.Value.Instance);

                if (temp == null)
                {
                    // Create - not found in database
                    dt.Rows.Add(ObjectStatusDataAccess.CreateDataRowFromObjectStatus(dt, item.Value));
                }
                else
                {
                    // Any difference in one of these nine fields makes the new status go into the
                    // insert table; a row equal in all of them is skipped and causes no database
                    // write.
                    if (!(temp.Class == item.Value.Class
                        && temp.OpState == item.Value.OpState
                        && temp.AdminState == item.Value.AdminState
                        && temp.Name == item.Value.Name
                        && temp.EventCode == item.Value.EventCode
                        && temp.ErrorCode == item.Value.ErrorCode
                        && temp.ConfigState == item.Value.ConfigState
                        && temp.Domain == item.Value.Domain
                        && temp.Node == item.Value.Node))
                    {
                        // Create - updated in databse compared to new status
                        dt.Rows.Add(ObjectStatusDataAccess.CreateDataRowFromObjectStatus(dt, item.Value));
                    }
                    // else - nothing updated - no need to insert into dt -- dont need to update in db
                }
            }

            // Delete statuses not existing anymore
            foreach (var item in existing)
            {
                // Stored rows are compared against the dictionary keys, which are the instance
                // strings built above.
                if (!objectStatusDictionary.ContainsKey(item.Instance))
                {
                    objectStatusDataAccess.Delete(this._self.DataPowerId.Value, item.ObjectStatusId.Value);
                }
            }

            // Deletes run before the bulk insert, so rows for vanished instances are gone before
            // new and changed rows are written.
            objectStatusDataAccess.BulkInsert(dt);
        }

        /// <summary>
        /// Used for SNMP versions other than v3. It walks the whole subtree under oid with the read
        /// community and fills list in place. The walk's returned count is discarded; the list is
        /// what is used.
        /// </summary>
        private List<Variable> GetObjectStatus(ObjectIdentifier oid)
        {
            List<Variable> list = new List<Variable>();

            Task<int> task = Messenger.WalkAsync(
                            _self.SnmpVersion,
                            new IPEndPoint(IPAddress.Parse(_self.Server), _self.Port),
                            new OctetString(_self.ReadCommunity),
            oid,
                            list,
                            WalkMode.WithinSubtree);

            // .Result blocks this thread, so a timeout or SNMP error reaches the caller wrapped in
            // an AggregateException, which the callers' catch-all handlers log.
            int _ = TimeoutAfter(task, new TimeSpan(0, 3, 0)).Result;

            return list;
        }

        /// <summary>
        /// Races task against a delay. If task finishes first, the delay is cancelled and the
        /// task's result or exception is passed on. Otherwise a TimeoutException is thrown. On
        /// timeout it only stops waiting; task itself is not cancelled here.
        /// </summary>
        public async Task<TResult> TimeoutAfter<TResult>(Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new System.Threading.CancellationTokenSource())
            {
                // WhenAny returns whichever task finished first without throwing, which is why the
                // identity check below is needed.
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task;  // Very important in order to propagate exceptions
                }
                else
                {
                    // The message shows the timeout in readable form, for example "3 minutes" for
                    // the TimeSpan used by the callers.
                    throw new TimeoutException("The operation has timed out after " + TimeSpans.ToReadableString(timeout, 1, TimeSpans.DisplayFormat.Long));
                }
            }
        }

        /// <summary>
        /// Builds SNMPv3 authentication and privacy providers from the device settings, runs
        /// discovery, and then walks table with GetTableAsync. The walk is bounded by three minutes
        /// here and also by its own 90-second loop limit.
        /// </summary>
        private async Task<List<Variable>> GetObjectStatusV3(ObjectIdentifier table)
        {
            const int timeout = 30000;

            // v3 requests carry SecurityName as the user, so without it no request could be built.
            if (string.IsNullOrEmpty(_self.SecurityName))
            {
                Console.WriteLine("User name need to be specified for v3.");
                throw new InvalidOperationException("User name need to be specified for v3.");
            }

            // A SecurityLevel above 0 selects authentication from AuthenticationProtocol; a level
            // of 0 or below uses the provider that does no authentication.
            IAuthenticationProvider auth = _self.SecurityLevel > 0
                ? GetAuthenticationProviderByName(_self.AuthenticationProtocol, _self.AuthenticationPassword)
                : DefaultAuthenticationProvider.Instance;
            // The engine id from the settings is converted to bytes and set on every privacy
            // provider built below.
            byte[] engineID = SnmpConnector.StringToByteArray(_self.ContextEngineID);
            IPrivacyProvider priv;
            // Level 2 is the only level that takes its privacy provider from PrivacyProtocol.
            // Value 1 selects DES, value 4 selects AES, and any other value falls back to the
            // default privacy provider, as levels 0 and 1 do.
            if (_self.SecurityLevel == 2)
            {
                if (_self.PrivacyProtocol == 1)
                {
                    if (DESPrivacyProvider.IsSupported)
                        priv = new DESPrivacyProvider(new OctetString(_self.PrivacyPassword), auth) { EngineId = new OctetString(engineID) };
                    else
                    {
                        Console.WriteLine("DES (ECB) is not supported by .NET Core.");
                        throw new NotSupportedException("DES (ECB) is not supported by .NET Core.");
                    }
                }
                else if (_self.PrivacyProtocol == 4)
                {
                    // When the runtime cannot do the cipher, the NotSupportedException comes up
                    // through .Result to the caller's catch.
                    if (AESPrivacyProviderBase.IsSupported)
                    {
                        AESPrivacyProvider dfd = new AESPrivacyProvider(new OctetString(_self.PrivacyPassword), auth);
                        dfd.EngineId = new OctetString(engineID);
                        priv = dfd;
                    }
                    else
                    {
                        Console.WriteLine("AES128 is not supported by .NET Core.");
                        throw new NotSupportedException("AES128 is not supported by .NET Core.");
                    }
                }
                else
                    priv = new DefaultPrivacyProvider(auth) { EngineId = new OctetString(engineID) };
            }
            else
                priv = new DefaultPrivacyProvider(auth) { EngineId = new OctetString(engineID) };

            IPEndPoint receiver = new IPEndPoint(IPAddress.Parse(_self.Server), _self.Port);
            // Discovery gets a report message from the device, with a 30000 ms wait. That report
            // is passed to the first GetNext request.
            Discovery discovery = Messenger.GetNextDiscovery(SnmpType.ReportPdu);
            ReportMessage report = discovery.GetResponse(timeout, receiver);

            #region Only used for debug output
            if (_settings.EnableDebugOutput)
            {
                _log.DebugFormat("Discovery - ReportMessage version: {0}", report.Version);
            }
            #endregion Only used for debug output

            // The task starts here and is awaited twice: once through TimeoutAfter, which throws
            // if three minutes pass, and once for its result.
            Task<List<Variable>> result = GetTableAsync(table, priv, receiver, report);

            // Protection against never-ending request
            List<Variable> test = TimeoutAfter(result, new TimeSpan(0, 3, 0)).Result;

            // result has finished by this point, since TimeoutAfter returned normally, so .Result
            // does not block.
            return result.Result;
        }

        /// <summary>
        /// Maps the configured number to a provider: 1 gives MD5 and 2 gives SHA1. Any other value
        /// throws, so a positive SecurityLevel needs one of these two values.
        /// </summary>
        public static IAuthenticationProvider GetAuthenticationProviderByName(int authentication, string phrase)
        {
            if (authentication == 1)
            {
                return new MD5AuthenticationProvider(new OctetString(phrase));
            }
            else if (authentication == 2)
            {
                return new SHA1AuthenticationProvider(new OctetString(phrase));
            }
            else
            {
                throw new ArgumentException("unknown name", "authentication");
            }
        }

        /// <summary>
        /// Walks table with repeated v3 GetNext requests. Each request asks for the id that follows
        /// the last one received, and every variable inside the table subtree is collected.
        /// </summary>
        private async Task<List<Variable>> GetTableAsync(ObjectIdentifier table, IPrivacyProvider priv, IPEndPoint receiver, ISnmpMessage report)
        {
            List<Variable> result = new List<Variable>();
            string rowMask = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.1.", table);
            string subTreeMask = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.", table);
            // The first request asks for the variable after the table OID itself, which is the
            // table's first cell.
            var vList = new List<Variable>()
            {
              new Variable(table)
            };

            Stopwatch sw = new Stopwatch();
            sw.Start();
            // The loop stops at the first id outside the subtree. After each round it also stops
            // once 90 seconds have passed, and it then returns the variables collected so far.
            do
            {
                // Message and request ids are taken fresh for each request, and the report from
                // the previous reply goes in as the v3 context.
                var request = new GetNextRequestMessage(VersionCode.V3, Messenger.NextMessageId, Messenger.NextRequestId, new OctetString(_self.SecurityName), vList, priv, Messenger.MaxMessageSize, report);
                var reply = await request.GetResponseAsync(receiver).ConfigureAwait(false);
                // Each reply is kept as the report for the next request, so later requests are
                // built from the latest message from the device.
                report = reply;
                #region Only used for debug output
                if (_settings.EnableDebugOutput)
                {
                    _log.DebugFormat("reply.Pdu().Variables version: {0}", report.Version);
                }
                #endregion Only used for debug output
                bool breakMode = false;
                foreach (var v in reply.Pdu().Variables)
                {
                    // Sorting does not stop here: the first variable outside the subtree ends both
                    // the foreach and, through breakMode, the do loop.
                    if (!v.Id.ToString().StartsWith(subTreeMask, StringComparison.Ordinal))
                    {
                        breakMode = true;
                        break;
                    }

                    #region Only used for debug output
                    if (_settings.EnableDebugOutput)
                    {
                        _log.DebugFormat("no break {0}", v.Id.ToString());
                    }
                    #endregion Only used for debug output
                    // Only the last variable in the reply is left in vList, so the next GetNext
                    // continues from the last id received.
                    vList.Clear();
                    vList.Add(new Variable(v.Id));
                    result.Add(v);
                }

                if (breakMode)
                {
                    break;
                }
            } while (sw.Elapsed < new TimeSpan(0, 1, 30));

            return result;
        }
        #endregion Methods
    }
}
