/*
 * Keeps an endpoint security installation present or removed to match agent configuration, through
 * one shared instance. Configuration changes, a periodic timer and Start all lead to ExecuteNow.
 * ExecuteNow queues a pass on a single maintenance thread, where DoWork reads the stored status
 * and the enabled and frozen settings, calls the client to install or uninstall, and writes the
 * result back to AV1Config and EndpointSecurityData. Each timer tick also removes old report files
 * and applies a retry back-off, based on the time of the first installation failure and a failure
 * mode kept in memory. Once the status is Installing or Installed, DoWork sets up the quarantine
 * and reports folder watchers, and each new report file raises NewReportAvailable. Construction
 * only wires these parts together; nothing runs until Start, and Stop disables the timer before
 * stopping the thread.
 */
using System;
using System.Linq;
using com.branovik.agent.framework;
using log4net;
using System.IO;
using dradaria.agent.rpmagent.util;
using dradaria.agent.framework.util;
using System.Net.NetworkInformation;
using dradaria.agent.repository;
using System.Diagnostics;
using PandaInterface;
using System.Runtime.InteropServices;

namespace EndpointSecurity
{
    public partial class EndpointSecurityMaintenance
    {

        #region Constants
        /// <summary>
        /// Configuration item names; most of these keys are registered in the constructor, so a
        /// change to them is delivered to OnConfigItemChanged.
        /// </summary>
        private const String KEY_ENDPOINT_SECURITY_ENABLED = "EndpointSecurityEnabled";
        private const String KEY_ENDPOINT_SECURITY_EXCHANGE_ENABLED = "ExchangeEmailProtectionEnabled";

        private const String KEY_ENDPOINT_SECURITY_ALLOW_REBOOT = "EndpointSecurityReboot";
        private const String KEY_ENDPOINT_SECURITY_CLEAN_UP = "EndpointSecurityCleanUp";
        private const String KEY_ENDPOINT_SECURITY_ALLOW_UPGRADE = "EndpointSecurityUpgradeStatus";
        private const String KEY_ENDPOINT_SECURITY_EXCHANGE_ALLOW_UPGRADE = "ExchangeEmailProtectionUpgrade";
        private const String KEY_ENDPOINT_SECURITY_UPGRADE_ALLOW_REBOOT = "EndpointSecurityUpgradeReboot";
        private const string KEY_ENDPOINT_SECURITY_FORCE_INSTALL = "EndpointSecurityForceInstall";
        /// <summary>
        /// Public so other classes can use the same key strings when reading or pushing these
        /// items.
        /// </summary>
        public const String KEY_ENDPOINT_SECURITY_AV1_TIMESTAMP = "AV1Timestamp";
        public const String KEY_ENDPOINT_SECURITY_FROZEN = "EndpointSecurityFrozen";
        public const String KEY_EXCHANGE_USER = "ExchangeEmailProtectionUsername";
        public const String KEY_EXCHANGE_PASSWORD = "ExchangeEmailProtectionPassword";

        //frozen time to wait befor we can retry install after getting frozen
        private static readonly TimeSpan NINETY_DAYS = new TimeSpan(90, 0, 0, 0);
        /// <summary>
        /// Used twice: MaintenanceTimerElapsed stops queuing retries once the first failure is
        /// older than this, and DoAV1ReportsDirectoryMaintenance deletes report files created
        /// longer ago than this.
        /// </summary>
        private static readonly TimeSpan THREE_DAYS = new TimeSpan(72, 0, 0);

        /// <summary>
        /// 3,600,000 ms, given to the maintenance timer at construction; the back-off in
        /// MaintenanceTimerElapsed counts in these ticks.
        /// </summary>
        private const int ONE_HOUR_MS = 60 * 60 * 1000;  //  1 hour, in milliseconds

        public const string ES_MAINTENANCE_THREAD_NAME = "EndpointSecurityMaintenance";
        #endregion

        
        #region delegates
        /// <summary>
        /// Getter and setter shapes taken by the DealWith*ConfigItem helpers, so one helper can
        /// compare and store a value held anywhere, such as the static Exchange accessors at the
        /// end of the class.
        /// </summary>
        delegate string GetStringConfigItemHandler();
        delegate void SetStringConfigItemHandler(string value);
        delegate bool GetBoolConfigItemHandler();
        delegate void SetBoolConfigItemHandler(bool value);
        delegate int GetIntConfigItemHandler();
        delegate void SetIntConfigItemHandler(int value);
        #endregion

        #region singleton class
        /// <summary>
        /// The static initializer runs once per application domain, so the private constructor runs
        /// at most once and Instance always returns this object.
        /// </summary>
        static readonly EndpointSecurityMaintenance instance = new EndpointSecurityMaintenance();

        /// <summary>
        /// Wires everything but starts nothing: it builds the client, subscribes
        /// OnConfigItemChanged to the configuration keys, and creates the worker thread and timer
        /// with their handlers attached.
        /// </summary>
        private EndpointSecurityMaintenance()
        {
            logger = new AgentLog(LogManager.GetLogger(typeof(EndpointSecurityMaintenance)));

            endpointSecurityClient = new EndpointSecurityPandaClient();

            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_ALLOW_REBOOT, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_UPGRADE_ALLOW_REBOOT, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_CLEAN_UP, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_ENABLED, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_EXCHANGE_ENABLED, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_EXCHANGE_USER, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_EXCHANGE_PASSWORD, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_AV1_TIMESTAMP, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_ALLOW_UPGRADE, OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_FORCE_INSTALL, OnConfigItemChanged);

            // subscribe to SIS configuration
            AgentConfigManager.RegisterConfigItem("SIS URL", OnConfigItemChanged);
            // DoWork neither installs nor uninstalls until ApplianceConfig has both a SIS server
            // URL and probe endpoints, so these two subscriptions go with that check.
            AgentConfigManager.RegisterConfigItem("ProbeList", OnConfigItemChanged);
            AgentConfigManager.RegisterConfigItem(KEY_ENDPOINT_SECURITY_FROZEN, OnConfigItemChanged);

            EndPointSecurityConfiguration.RegisterConfigItems();

            // One worker thread runs DoWork for each queued item, and its queue is limited to a
            // single pending entry.
            maintenanceThread = new TriggeredThreadUsingDelegates(ES_MAINTENANCE_THREAD_NAME);
            maintenanceThread.Logger = logger;
            maintenanceThread.MaxQueueSize = 1;

            maintenanceThread.ExecuteTask += DoWork;

            // The timer stays idle until Start sets Enabled, and each Elapsed event calls
            // MaintenanceTimerElapsed.
            maintenanceTimer = new TimerReplacement("ESMaintenanceTimer", logger, ONE_HOUR_MS);
            maintenanceTimer.Elapsed += MaintenanceTimerElapsed;
        }

        public static EndpointSecurityMaintenance Instance
        {
            get
            {
                return instance;
            }
        }
        #endregion

        #region Class Test

        /// <summary>
        /// Console entry point that starts the critical-thread machinery with console logging and
        /// sets up only the reports watcher. It never calls Start, so no install work is queued.
        /// </summary>
        class Test
        {
            static void Main(string[] args)
            {
                // hook-up logging 
                AgentConsoleILogImplementation iLogImplementation = new AgentConsoleILogImplementation();
                CriticalThreads.Instance.Logger = new AgentConsoleLogger(iLogImplementation);

                CriticalThreads.Instance.Start();

                EndpointSecurityMaintenance.Instance.SetupESEventsReportsMonitoring();

                Console.WriteLine("Done");
                Console.ReadLine();
            }
        }

        #endregion

        /// <summary>
        /// Console entry point that prints the machine's RAM in MB and what CheckRAM returns.
        /// </summary>
        class TestGetRam
        {
            static void Main(string[] args)
            {

                // Integer division truncates: 8,589,934,592 bytes gives 8192, and any remainder
                // under one MB is dropped.
                ulong ramSizeInMB = EndpointSecurityMaintenance.Instance.GetRAM() / (1024 * 1024);
                Console.WriteLine("RAM in MB = {0}", ramSizeInMB);

                bool checkRAMFlag = EndpointSecurityMaintenance.Instance.CheckRAM();
                Console.WriteLine("CheckRAM() returns: {0}", checkRAMFlag);

                Console.WriteLine("Done");
                Console.ReadLine();
            }

        }

        #region members

        #region ESInstallation
        /// <summary>
        /// The one thread on which DoWork, and therefore every install and uninstall, runs;
        /// ExecuteNow only adds work to it.
        /// </summary>
        TriggeredThreadUsingDelegates maintenanceThread;
        AgentLog logger;
        
        /// <summary>
        /// Always the concrete client created in the constructor; RunUpdateCatalog depends on this
        /// when it casts back to that type.
        /// </summary>
        IEndpointSecurityClient endpointSecurityClient;
        bool newInstallationInfoAvailable;
        bool newDefinitionFileInfoAvailable;
        /// <summary>
        /// Plain flags with no locking, read and written through the properties below. In this
        /// class, only the watcher callback and DoInitialQuarantineAndReportSubmit set
        /// newReportAvailable, and only to true.
        /// </summary>
        bool newReportAvailable;
        bool newConfigurationUpdateAvailable;
        TimerReplacement maintenanceTimer;
        /// <summary>
        /// The current reports-folder watcher. SetupESEventsReportsMonitoring replaces it and
        /// disposes the old one; it stays null if the folder never existed.
        /// </summary>
        MyFileWatcherImplementedAsAnObjectAdapter reportsWatcher;

        /// <summary>
        /// The date time that all concerned interested parties (UI and server communication) can use to determine
        /// if new installation related information is available after this time.
        /// Use SetNewInstallationInfoAvailable & IsNewInstallationInfoAvaialable instead
        /// </summary>
        DateTime? lastNewInstallationInfoAvailableTime = null;
        /// <summary>
        /// Guards the nullable time. The install and uninstall paths write it on the maintenance
        /// thread, and the public check reads it from its caller's thread; a nullable DateTime
        /// spans more than one machine word.
        /// </summary>
        object lockLastNewInstallationInfoAvailableTime = new object();

        /// <summary>
        /// Other than having a backoff policy of 3 days in setting the InstallationFailureTime,
        /// we also want to override that backoff policy when the installation failed due to
        /// obviously non-network reason, e.g. known incompatible 3rd party AV exists and SIS says to always attempt uninstall.
        /// In that case, we will always re-try every 6 hours in case the user has manually removed the existing AV product.
        /// It is not so useful to put an equally retry if the installation failure is network related, e.g. probe is down.
        /// </summary>
        enum InstallationFailureMode
        {
            /// <summary>
            /// None is also the value after the process restarts, because the field below is never
            /// saved.
            /// </summary>
            None,
            Network,
            NonNetwork
        };

        /// <summary>
        /// Kept only in this object, not with EndpointSecurityData. After a restart it is None even
        /// if InstallationFailureTime was saved, so MaintenanceTimerElapsed treats a recent failure
        /// as unknown, clears the time and retries at once.
        /// </summary>
        InstallationFailureMode installationFailureMode = InstallationFailureMode.None;
        #endregion

        #endregion members

        #region properties

        /// <summary>
        /// Write-only. It replaces this class's logger and the client's, but the thread and timer
        /// keep the logger they were given in the constructor.
        /// </summary>
        public AgentLog Logger
        {
            set
            {
                logger = value;
                endpointSecurityClient.Logger = value;
            }
        }

        /// <summary>
        /// Stamps the local time. The install and uninstall paths call this after every attempt
        /// that returns, whether it succeeded or not.
        /// </summary>
        public void SetNewInstallationInfoAvailable()
        {
            lock (lockLastNewInstallationInfoAvailableTime)
            {
                lastNewInstallationInfoAvailableTime = DateTime.Now;
            }
        }
       
        /// <summary>
        /// Check for new installation info availablity
        /// </summary>
        /// <param name="checkTime">Need to be after this time in order to return true</param>
        /// <returns></returns>
        public bool IsNewInstallationInfoAvaialable(DateTime checkTime)
        {
            lock (lockLastNewInstallationInfoAvailableTime)
            {
                // The stamp must be strictly later. Stamped at 10:00:00, a checkTime of 10:00:00
                // gives false and 09:59:59 gives true; before any stamp the result is false. The
                // stamp comes from DateTime.Now, so checkTime must be local time.
                if (lastNewInstallationInfoAvailableTime.HasValue)
                {
                    return lastNewInstallationInfoAvailableTime.Value > checkTime;
                }
            }

            return false;
        }

        /// <summary>
        /// Plain get and set with no side effects; this class never sets it itself.
        /// </summary>
        public bool NewDefinitionFileInfoAvailable
        {
            get
            {
                return newDefinitionFileInfoAvailable;
            }

            set
            {
                newDefinitionFileInfoAvailable = value;
            }
        }

        /// <summary>
        /// Set to true by eventReportsWatcher_Created and by DoInitialQuarantineAndReportSubmit;
        /// this class never clears it.
        /// </summary>
        public bool NewReportAvailable
        {
            get
            {
                return newReportAvailable;
            }

            set
            {
                newReportAvailable = value;
            }
        }

        public bool NewConfigurationUpdateAvailable
        {
            get
            {
                return newConfigurationUpdateAvailable;
            }

            set
            {
                newConfigurationUpdateAvailable = value;
            }
        }

        #endregion properties

        /// <summary>
        /// Runs on each timer tick. It first removes old report files, then decides whether to
        /// queue a DoWork pass. With no recorded failure it always queues; once the first failure
        /// is older than THREE_DAYS it never queues, so only other ExecuteNow callers can start an
        /// install from then on. Exceptions are logged and go no further.
        /// </summary>
        void MaintenanceTimerElapsed()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("MaintenanceTimerElapsed - begin");
            }
            try
            {
                // Placed before the back-off check, so cleanup happens on every tick even while
                // retries are held back.
                DoAV1ReportsDirectoryMaintenance();

                DateTime? installationFailureTime = EndpointSecurityData.Instance.InstallationFailureTime;
                if (installationFailureTime == null)
                {
                    // installation has not failed before
                    ExecuteNow();
                }
                else
                {
                    //3 days backoff
                    if ((DateTime.Now - installationFailureTime.Value) <= THREE_DAYS)
                    {
                        // Inside the window, the mode sets how often to retry. Example: first
                        // failure at 08:00 and a tick at 11:00 gives 3 hours. With None the time
                        // is cleared and the install is retried, with Network it is retried, and
                        // with NonNetwork the tick waits.
                        if (installationFailureMode == InstallationFailureMode.None)
                        {
                            //installation failure is none network related,
                            //or that it is unknown
                            // or that the installation failure time is equal to the
                            // install start version which might be caused by
                            // when you the start install, you get an event saying installation failed;
                            // due to ESInstall thread bound to kill ealier when it is terminated (of the previous thread)
                            EndpointSecurityData.Instance.InstallationFailureTime = null;
                            // Saving the cleared time lets a failure on this retry be timestamped
                            // again, which starts a fresh 72-hour window.
                            EndpointSecurityData.Instance.Save();
                            ExecuteNow();
                        }
                        else if (installationFailureMode == InstallationFailureMode.Network)
                        {
                            // check every hour
                            ExecuteNow();
                        }
                        else if (installationFailureMode == InstallationFailureMode.NonNetwork)
                        {
                            TimeSpan timePassedSinceInstallationFailure = DateTime.Now - installationFailureTime.Value;
                            // Counted from the first recorded failure, which
                            // InstallEndpointSecurity never overwrites. Once six hours have
                            // passed, this holds on every tick until the 72-hour limit.
                            if (timePassedSinceInstallationFailure.TotalHours >= 6)
                            {
                                // check every 6 hours
                                ExecuteNow();
                            }
                            else
                            {
                                if (logger.IsInfoEnabled)
                                {
                                    logger.Info("Not calling ExecuteNow() because it has not been 6 hours since the installation failure.");
                                }
                            }
                        }
                    }
                    else
                    {
                        //installation has been failing too long; just stop trying
                        if (logger.IsWarnEnabled)
                        {
                            // InstallationFailureTime stays set, so this branch repeats on every
                            // tick until an install started another way succeeds and clears it.
                            logger.Warn("72 hours has passed since installation failure.  Not re-trying installation.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Exception caught in MaintenanceTimerElapsed:", ex);
                }
            }
            finally
            {
                if (logger.IsInfoEnabled)
                {
                    logger.Info("MaintenanceTimerElapsed - end");
                }
            }
        }

        /// <summary>
        /// Order matters. The worker thread starts before ExecuteNow queues the first pass, and the
        /// timer is enabled last, so no tick comes before that first pass is queued. Exceptions are
        /// not caught here and reach the caller.
        /// </summary>
        public void Start()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Start - begin");
            }

            try
            {
                // load configuration from registry if exist
                AV1Config config = AV1Config.Instance;
                // Save writes the just-loaded settings back before any worker pass can change
                // them.
                config.Save();

                maintenanceThread.Start();

                // if a service stops upon rebooting or any unexpected failures, upon reboot
                // check to see if AV is installed already we need to take care of the following:-
                // a) protection reset on startup
                // b) re-send previous quarantine file
                // c) re-send previous report
                DoInitialQuarantineAndReportSubmit();

                // The first pass is queued here instead of waiting for a tick. The quarantine and
                // report step above ran first on this thread with the stored status, and it
                // returns early while that status is Unknown, because detection only happens
                // inside DoWork.
                ExecuteNow();

                maintenanceTimer.Enabled = true;
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Start - end");
                }
            }
        }

        /// <summary>
        /// Stops the maintenance timer and the worker thread before shutting down ConfigurationApplyManager.
        /// </summary>
        public void Stop()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("Stop - begin");
            }
            try
            {
                // The timer is disabled first so that no tick queues work while the thread is
                // being stopped.
                maintenanceTimer.Enabled = false;
                maintenanceThread.Stop();

                ConfigurationApplyManager.Instance.Shutdown();
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("Stop - end");
                }
            }
        }

        /// <summary>
        /// Resends quarantine information of both kinds and raises NewReportAvailable whenever the
        /// stored status is anything other than Unknown or NotInstalled, including Installing and
        /// the failed states. Errors are logged at info level and not rethrown, so Start always
        /// goes on to its first ExecuteNow.
        /// </summary>
        private void DoInitialQuarantineAndReportSubmit()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("DoInitialQuarantineAndReportSubmit - begin");
            }
            try
            {
                // Unknown is treated like NotInstalled because Start calls this before DoWork has
                // detected the real status.
                if (AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.Unknown
                    || AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.NotInstalled)
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("ES not installed/unknown status returning.DoInitialQuarantineAndReportSubmit - end");
                    }
                    return;
                }

                //If the server has not received the report yet, send again anyway
                QuarantineDataCollector.Instance.SendQuarantineFileInfo(QuarantineDataCollector.QuarantineType.Both);

                NewReportAvailable = true;
            }
            catch (Exception e)
            {
                if (logger.IsInfoEnabled)
                {
                    logger.Info("DoInitialQuarantineAndReportSubmit" + e.Message);
                }
                if (logger.IsInfoEnabled)
                {
                    logger.Info("DoInitialQuarantineAndReportSubmit - end");
                }
            }
        }


        /// <summary>
        /// Called at the end of every DoWork pass that does not throw. While the status is
        /// Installing or Installed, the quarantine watcher launch and the reports watcher setup
        /// repeat on each pass; for any other status this method only logs.
        /// </summary>
        void LaunchServiceMonitorsIfRequired()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("LaunchServiceMonitorsIfRequired - begin");
            }

            if (AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.Installing
                || AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.Installed)
            {
                //even if installationd didn't get trigger yet, since after registry is being
                //changed, service would get restart we need to lauch monitors anyway
                QuarantineDataCollector.Instance.LaunchQuarantineDirectoryWatcher();
                // Each call replaces the watcher of the reports folder.
                SetupESEventsReportsMonitoring();
                if (logger.IsInfoEnabled)
                {
                    logger.Info("LaunchServiceMonitorsIfRequired - EventsReportsMonitoring & QuarantineFileWatcher are launched");
                }
            }

            if (logger.IsInfoEnabled)
            {
                logger.Info("LaunchServiceMonitorsIfRequired - end");
            }
        }

        /// <summary>
        /// Deletes files created more than THREE_DAYS ago from the AV1Reports temp folder and its
        /// Completed and Failed subfolders. Only files directly inside each folder are examined;
        /// subfolders are left alone. Each folder has its own try, so an error in one folder does
        /// not stop the others, though an exception on one file ends the rest of that folder.
        /// </summary>
        private void DoAV1ReportsDirectoryMaintenance()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("DoAV1ReportsDirectoryMaintenance - begin");
            }

            try
            {
                String tempfolder = Utility.GetTempFolder() + "\\AV1Reports";

                String completedFolder = Path.Combine(tempfolder, "Completed");
                String failedFolder = Path.Combine(tempfolder, "Failed");

                //leftover files
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(tempfolder);
                    if (dir.Exists)
                    {
                        FileInfo[] infos = dir.GetFiles();
                        foreach (FileInfo info in infos)
                        {
                            // A file created 73 hours ago is deleted; one created exactly 72 hours
                            // ago is kept, because the test is strictly greater. CreationTime is
                            // local time, matching DateTime.Now.
                            if (DateTime.Now - info.CreationTime > THREE_DAYS)
                            {
                                if (logger.IsInfoEnabled)
                                {
                                    logger.Info("Deleting old gargbage report file: " + info.FullName);
                                }

                                info.Delete();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(String.Format("Faield deleting files in {0}",tempfolder), ex);
                    }
                }


                //completed files
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(completedFolder);
                    if (dir.Exists)
                    {
                        FileInfo[] infos = dir.GetFiles();
                        foreach (FileInfo info in infos)
                        {
                            if (DateTime.Now - info.CreationTime > THREE_DAYS)
                            {
                                if (logger.IsInfoEnabled)
                                {
                                    logger.Info("Deleting old completed report file: " + info.FullName);
                                }

                                info.Delete();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(String.Format("Faield deleting files in {0}", completedFolder), ex);
                    }
                }


                //errored files
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(failedFolder);
                    if (dir.Exists)
                    {
                        FileInfo[] infos = dir.GetFiles();
                        foreach (FileInfo info in infos)
                        {
                            if (DateTime.Now - info.CreationTime > THREE_DAYS)
                            {
                                if (logger.IsInfoEnabled)
                                {
                                    logger.Info("Deleting old failed report file: " + info.FullName);
                                }

                                info.Delete();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error(String.Format("Faield deleting files in {0}", failedFolder), ex);
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Exception caught in DoAV1ReportsDirectoryMaintenance: ", ex);
                }
            }
            finally
            {
                if (logger.IsInfoEnabled)
                {
                    logger.Info("DoAV1ReportsDirectoryMaintenance - end");
                }
            }
        }

        /// <summary>
        /// Only queues work and returns at once; DoWork runs later on the maintenance thread. The
        /// null item becomes DoWork's argument, which DoWork ignores.
        /// </summary>
        public void ExecuteNow()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("ExecuteNow - begin");
            }
            /// maintenance thread asks itself to launch a new task (the install or uninstall task)
            /// since we know we are running on the maintenance thread, when we call ExecuteNow() we know it is valide to
            /// create/modify variables in the data struct
            
            maintenanceThread.Enqueue(null);
            
            if (logger.IsDebugEnabled)
            {
                logger.Debug("ExecuteNow - end");
            }
        }

        /// <summary>
        /// Lets callers send a key and value through the same OnConfigItemChanged path that
        /// registered configuration changes take.
        /// </summary>
        public void SetConfigValue(string key, string value)
        {
            OnConfigItemChanged(key, value);
        }

        /// <summary>
        /// Parses with Boolean.TryParse, which accepts true or false in any case with surrounding
        /// whitespace, so True and false work but 1 or yes is logged as invalid and ignored. A null
        /// or empty value is ignored too. The setter and ExecuteNow run only when the parsed value
        /// differs from the current one, so sending the same value again queues no work.
        /// </summary>
        private void DealWithBooleanConfigItem(
            string key, 
            string value,
            GetBoolConfigItemHandler getHandler,
            SetBoolConfigItemHandler setHandler)
        {   
            if(String.IsNullOrEmpty(value))
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("OnConfigItemChanged: Null or empty {0} value.", key);
                }

                return;
            }

            bool val;
            if(!Boolean.TryParse(value, out val))
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("OnConfigItemChanged: Invalid {0} received: {1}.", key, value);
                }

                return;
            }

            if(getHandler() != val)
            {
                setHandler(val);

                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnConfigItemChanged: New {0} received: {1}.", key, value);
                }

                ExecuteNow();
            }
        }

        private void DealWithStringConfigItem(
            string key,
            string value,
            GetStringConfigItemHandler getHandler,
            SetStringConfigItemHandler setHandler)
        {
            // Logs the new value in full; use the five-argument overload with true for values that
            // must stay out of the log.
            DealWithStringConfigItem(key, value, getHandler, setHandler, false);
        }

        /// <summary>
        /// There is no null or empty check, so the value is stored as given. String != compares
        /// contents, so null and an empty string count as different values and either one replaces
        /// the other. hideValueInLogging keeps secret values, such as a password, out of the log.
        /// </summary>
        private void DealWithStringConfigItem(
            string key,
            string value,
            GetStringConfigItemHandler getHandler,
            SetStringConfigItemHandler setHandler,
            bool hideValueInLogging)
        {
            if (getHandler() != value)
            {
                setHandler(value);
                if (hideValueInLogging)
                {
                    if (logger.IsInfoEnabled)
                    {
                        logger.InfoFormat("OnConfigItemChanged: New {0} received.", key);
                    }
                }
                else if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnConfigItemChanged: New {0} received: {1}.", key, value);
                }

                ExecuteNow();
            }
        }

        /// <summary>
        /// Uses Int32.TryParse with default styles: 12 and -3 parse, while 1.5, 1e3 and values
        /// outside the Int32 range such as 2147483648 are logged as invalid and ignored. Like the
        /// other helpers, it stores the value and queues work only when the value actually changes.
        /// </summary>
        private void DealWithIntConfigItem(
            string key,
            string value,
            GetIntConfigItemHandler getHandler,
            SetIntConfigItemHandler setHandler)
        {
            if (String.IsNullOrEmpty(value))
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("OnConfigItemChanged: Null or empty {0} value.", key);
                }

                return;
            }

            int val;
            if (!Int32.TryParse(value, out val))
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("OnConfigItemChanged: Invalid {0} received: {1}.", key, value);
                }

                return;
            }

            if (getHandler() != val)
            {
                setHandler(val);

                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("OnConfigItemChanged: New {0} received: {1}.", key, value);
                }

                ExecuteNow();
            }
        }


        /// <summary>
        /// Places the reports folder next to the SDK's install folder, with the name PavReport: an
        /// install dir of C:\A\B\Bin gives C:\A\B\PavReport. Fake install mode, a null or empty
        /// install dir, and any exception (for instance a root install dir, whose Parent is null)
        /// fall back to the fixed default path.
        /// </summary>
        public String ReportsDirectory
        {
            get {
                if (AV1Config.Instance.FakeInstallMode)
                { 
                    return "C:\\Program Files\\Panda Software\\Panda Administrator 3\\PavReport";
                }

                String DEFAULT_AV1_REPORT_DIR = "C:\\Program Files\\Panda Software\\Panda Administrator 3\\PavReport";

                try
                {
                    String installDir = Panda.SDKGetInstallDir();

                    if (String.IsNullOrEmpty(installDir))
                    { 
                        if(logger.IsInfoEnabled)
                        {
                            logger.Info("SDK returned Null/Empty for Install dir.");
                        }

                        if(logger.IsInfoEnabled)
                        {
                            logger.Info("Defaulting to AV1 Report Directory: " + DEFAULT_AV1_REPORT_DIR);
                        }

                        return DEFAULT_AV1_REPORT_DIR;
                    }

                    DirectoryInfo di = new DirectoryInfo(installDir);

                    return Path.Combine(di.Parent.FullName, "PavReport");
                }
                catch (Exception e)
                {
                    if(logger.IsErrorEnabled)
                    {
                        logger.Error("Error retrieving AV1 Report Directory: " + e.Message);
                    }

                    if(logger.IsErrorEnabled)
                    {
                        logger.Error("Defaulting to AV1 Report Directory: " + DEFAULT_AV1_REPORT_DIR);
                    }

                    return DEFAULT_AV1_REPORT_DIR;
                }
            }
        }

        /// <summary>
        /// Acts only when the folder exists. It gives the folder to the SDK, then creates a watcher
        /// for files whose names end in }_body and sends their creation to
        /// eventReportsWatcher_Created. If the folder is missing, any earlier watcher stays in
        /// place. Exceptions are logged, never rethrown.
        /// </summary>
        public void SetupESEventsReportsMonitoring()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("SetupESEventsReportsMonitoring - begin");
            }
            try
            {
                String reportDir = ReportsDirectory;

                if (logger.IsInfoEnabled)
                {
                    logger.Info("AV1 Report Directory: "+ reportDir);
                }

                // If the SDK call or the watcher creation throws, the earlier watcher is kept and
                // the exception is logged below.
                if (System.IO.Directory.Exists(reportDir))
                {
                    //we need to set this so we can read the report after SDK returned the number of event found.
                    Panda.PandaSetReportsDirectory(reportDir);

                    MyFileWatcherImplementedAsAnObjectAdapter eventWatcher =
                new MyFileWatcherImplementedAsAnObjectAdapter(reportDir, "*}_body");
                    eventWatcher.Created += new FileSystemEventHandler(eventReportsWatcher_Created);
                    // The watcher of an earlier call is released once the new one is watching.
                    if (reportsWatcher != null)
                    {
                        reportsWatcher.Dispose();
                    }
                    reportsWatcher = eventWatcher;
                }
                else if(logger.IsWarnEnabled)
                {
                    logger.WarnFormat("Reports folder does not exist: {0}", reportDir);
                }
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("Exception caught in SetupESEventsReportsMonitoring():", ex);
                }
            }
            finally
            {
                if (logger.IsInfoEnabled)
                {
                    logger.Info("SetupESEventsReportsMonitoring - end");
                }
            }
        }

        /// <summary>
        /// Only logs the file name and raises the flag; the report is not read here. Several files
        /// created before the flag is next read add up to one true value.
        /// </summary>
        void eventReportsWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // AV1 has created a new report, set the flag so the report can be picked up next time the server check-in
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("New report found: {0}", e.Name);
            }
            NewReportAvailable = true;
        }


        /// <summary>
        /// One reconciliation pass. It detects the status if it is Unknown; then, only when a SIS
        /// URL and probe endpoints are set, it chooses install or uninstall from Enabled, Frozen
        /// and the status; finally it launches the monitors. Any exception ends the pass, is logged
        /// only at debug level, and skips the monitor launch for that pass.
        /// </summary>
        private void DoWork(object arg)
        {
            try
            {
                if (logger != null && logger.IsInfoEnabled)
                {
                    logger.Info("DoWork - begin");
                }
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug("AV1Config.Enabled = " + AV1Config.Instance.Enabled.ToString());
                }

                if (AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.Unknown)
                {
                    if(logger.IsInfoEnabled)
                    {
                        logger.Info("Current Endpoint Security installation status is unknown, detecting...");
                    }

                    // The detected result is stored, so later passes skip detection unless the
                    // status is set back to Unknown.
                    AV1Config.Instance.EndpointSecurityInstallationStatus = endpointSecurityClient.DetectEndpointSecurityInstallationStatus();
                }

                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("EndpointSecurityInstallationStatus: {0}", AV1Config.Instance.EndpointSecurityInstallationStatus.ToString());
                }

                // check if URL set
                // if we do, we can contact the SIS Server to get the probe list
                // if we don't can't do some of the installation steps
                if (String.IsNullOrEmpty(ApplianceConfig.Instance.SISServerURL))
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("SIS Server URL not set");
                    }
                }
                else if (ApplianceConfig.Instance.ProbeRepositoryEndpoints == null)
                {
                    if (logger.IsDebugEnabled)
                    {
                        logger.Debug("Probe list not set");
                    }
                }
                else
                {
                    // Frozen by itself only logs a warning here; it changes the outcome through
                    // the two conditions below.
                    if (AV1Config.Instance.Frozen)
                    {
                        if (logger.IsWarnEnabled)
                        {
                            logger.Warn("EndpointSecurity is frozen due to licensing.");
                        }
                    }

                    // False when no freeze time is stored. Example: frozen 91 days ago gives true
                    // and forces an uninstall even when Enabled is true. Frozen 10 days ago gives
                    // false, so a frozen agent with Enabled true matches neither branch, and
                    // nothing is installed or removed.
                    bool fIsNinetyDaysPassedSinceFrozen =
                        AV1Config.Instance.FrozenDateTime.HasValue &&
                        ((DateTime.Now - AV1Config.Instance.FrozenDateTime.Value) > NINETY_DAYS);
                    // Uninstall when disabled or frozen for more than 90 days. A status already in
                    // an uninstall state resumes that work; any other status starts afresh. If
                    // Enabled is neither FalseState nor TrueState and there is no long freeze,
                    // neither branch runs.
                    if ((AV1Config.Instance.Enabled == TriState.FalseState) || (AV1Config.Instance.Frozen && fIsNinetyDaysPassedSinceFrozen))
                    {
                        switch (AV1Config.Instance.EndpointSecurityInstallationStatus)
                        {
                            case EndpointSecurityInstallationStatus.Unknown:
                            case EndpointSecurityInstallationStatus.NotInstalled:
                            case EndpointSecurityInstallationStatus.Installing:
                            case EndpointSecurityInstallationStatus.Installed:
                            case EndpointSecurityInstallationStatus.InstallationFailed:
                                UninstallEndpointSecurity(WorkStart.Begin);
                                break;
                            case EndpointSecurityInstallationStatus.Uninstalling:
                            case EndpointSecurityInstallationStatus.UninstallationFailed:
                                UninstallEndpointSecurity(WorkStart.Resume);
                                break;
                        }
                    }
                    else if ( AV1Config.Instance.Enabled == TriState.TrueState && !AV1Config.Instance.Frozen)
                    {
                        // Install when enabled and not frozen. Installing or InstallationFailed
                        // resumes the earlier attempt. Every other status, Installed included,
                        // begins a new install, so each pass while installed calls the client's
                        // install again.
                        switch (AV1Config.Instance.EndpointSecurityInstallationStatus)
                        {
                            case EndpointSecurityInstallationStatus.Unknown:
                            case EndpointSecurityInstallationStatus.NotInstalled:
                            case EndpointSecurityInstallationStatus.Installed:
                            case EndpointSecurityInstallationStatus.Uninstalling:
                            case EndpointSecurityInstallationStatus.UninstallationFailed:

                                InstallEndpointSecurity(WorkStart.Begin);
                                break;
                            case EndpointSecurityInstallationStatus.Installing:
                            case EndpointSecurityInstallationStatus.InstallationFailed:
                                InstallEndpointSecurity(WorkStart.Resume);
                                break;
                        }

                    }
                }
                //finish off servic launch agent steps by launching service monitor(s)
                LaunchServiceMonitorsIfRequired();
            }
            catch (Exception e)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.Debug("Interrupted: ", e);
                }
            }
            finally
            {
                if (logger != null && logger.IsInfoEnabled)
                {
                    logger.Info("DoWork - end");
                }
            }
        }


        /// <summary>
        /// Runs one install attempt through the client and records the outcome. On success it marks
        /// Installed, turns off ExchangeAllowUpgrade, resets the failure mode, clears the saved
        /// failure time and re-applies configuration. On failure it marks InstallationFailed, saves
        /// a failure time only if none is set, picks the retry mode and resets the timer. There is
        /// no catch: a client exception leaves whatever status was set before the call and skips
        /// the installation-info stamp.
        /// </summary>
        private void InstallEndpointSecurity(WorkStart start)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("InstallEndpointSecurity - start");
            }

            try
            {
                if (start == WorkStart.Begin)
                {
                    // Only a fresh start forgets the last third-party AV detection; a resumed
                    // attempt keeps it.
                    AV1Config.Instance.Last3PAVDetected = null;
                }

                if (start != WorkStart.Resume)
                {
                    AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installing;
                }

                //we will use this to see if the installation failure was due to 3rd party AV we know not compatible
                //or that the installation failure is more of an unknown/network related.
                //for the first case, we want to be able to reply higher installation retry
                //second case, use the default or standard which is to retry in 3 days
                InstallationStates installStates = InstallationStates.UninstallAV;

                // The client must assign this out value, so its initial value never reaches the
                // checks below. Only Uninstall3PAV selects the NonNetwork mode; any other state
                // selects Network.
                bool fSuccess = endpointSecurityClient.InstallEndpointSecurity(start, out installStates);

                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.DebugFormat("InstallEndpointSecurity - success = {0}", fSuccess.ToString());
                }

                if (fSuccess)
                {
                    if (logger != null && logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("InstallEndpointSecurity - setting EndpointSecurityConfig.EndpointSecurityStatus to {0}.", EndpointSecurityInstallationStatus.Installed);
                    }

                    AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Installed;

                    if (logger.IsInfoEnabled)
                    {
                        logger.Info("Setting AV1Config.ExchangeAllowUpgrade to false.");
                    }
                    AV1Config.Instance.ExchangeAllowUpgrade = false;

                    //Resetting this for next time (which is if it get uninstalled again at a later stage)
                    installationFailureMode = InstallationFailureMode.None;

                    // Clearing and saving the failure time ends the back-off in
                    // MaintenanceTimerElapsed, so a later failure starts a new 72-hour window.
                    EndpointSecurityData.Instance.InstallationFailureTime = null;
                    EndpointSecurityData.Instance.Save();

                    ///since ES is already in a good installation state
                    ///all config from the existing config might not fire off (no value has been changed)
                    ///some config items config items need restart of cell agent 
                    /// (CellAgent, this assembly will be reloaded due to the reinstallation )
                    /// but other durable items such as uploadprobeip will not be applied
                    /// so let's do it manually, we known that EP is frozen if !enable, and AV1 is installed
                    /// that is why enable is true
                    /// 
                    EndPointSecurityConfiguration.ReApplyConfigurationAfterInstall();
                }
                else
                {
                    if (logger != null && logger.IsDebugEnabled)
                    {
                        logger.DebugFormat("InstallEndpointSecurity - setting EndpointSecurityConfig.EndpointSecurityStatus to {0}.", EndpointSecurityInstallationStatus.InstallationFailed);
                    }

                    AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.InstallationFailed;

                    // Only the first failure is timestamped. Later failures keep the original
                    // time, and both the 72-hour and six-hour checks measure from it.
                    if (EndpointSecurityData.Instance.InstallationFailureTime == null)
                    {
                        EndpointSecurityData.Instance.InstallationFailureTime = DateTime.Now;
                        EndpointSecurityData.Instance.Save();
                    }

                    if (installStates == InstallationStates.Uninstall3PAV)
                    {
                        /// try once every six hours (until the Uninstall3PAV flag on SIS is changed to allow no-uninstall
                        installationFailureMode = InstallationFailureMode.NonNetwork;
                    }
                    else
                    {
                        ///defaults to re-install after 3 days
                        installationFailureMode = InstallationFailureMode.Network;
                    }

                    //!important to start checking to see if there is any new SIS and AV1 installation from server
                    //when installation fails, we do want to check every hour
                    //restore every hour checking for the ES maintenance thread for checking new installation availablity
                    //we are not that particular about a 10 minutes checking time because
                    // 1) we want the agent not to be too busy
                    // 2) typical installation failing is mostly due to network condition

                    try
                    {
                        // Wrapped on its own so that a timer error cannot skip the
                        // installation-info stamp below.
                        maintenanceTimer.ResetInterval();
                    }
                    catch (Exception ex)
                    {
                        if (logger.IsErrorEnabled)
                        {
                            logger.Error("Exception thrown calling maintenanceTimer.RunNow(): ", ex);
                        }
                    }
                }

                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.DebugFormat("InstallEndpointSecurity - setting EndpointSecurityConfig.NewInstallationInfoAvailable to {0}.", "TRUE");
                }

                SetNewInstallationInfoAvailable();
            }
            finally
            {
                if (logger.IsDebugEnabled)
                {
                    logger.Debug("InstallEndpointSecurity - end");
                }
            }
        }

        /// <summary>
        /// Sets Uninstalling before calling the client, so if the client throws, the status stays
        /// Uninstalling and a later disabling pass resumes instead of restarting. The start value
        /// is passed through unchanged, and the outcome becomes NotInstalled or
        /// UninstallationFailed. Uninstall failures record no failure time, so they do not hold
        /// back the timer's retries.
        /// </summary>
        private void UninstallEndpointSecurity(WorkStart start)
        {
            AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.Uninstalling;

            bool fSuccess = endpointSecurityClient.UninstallEndpointSecurity(start);
            if (logger != null && logger.IsDebugEnabled)
            {
                logger.DebugFormat("UninstallEndpointSecurity - success = {0}", fSuccess.ToString());
            }

            if (fSuccess)
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.DebugFormat("UninstallEndpointSecurity - setting EndpointSecurityConfig.EndpointSecurityStatus to {0}.", EndpointSecurityInstallationStatus.NotInstalled);
                }

                AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.NotInstalled;
            }
            else
            {
                if (logger != null && logger.IsDebugEnabled)
                {
                    logger.DebugFormat("UninstallEndpointSecurity - setting EndpointSecurityConfig.EndpointSecurityStatus to {0}.", EndpointSecurityInstallationStatus.UninstallationFailed);
                }

                AV1Config.Instance.EndpointSecurityInstallationStatus = EndpointSecurityInstallationStatus.UninstallationFailed;
            }

            if (logger != null && logger.IsDebugEnabled)
            {
                logger.DebugFormat("UninstallEndpointSecurity - setting EndpointSecurityConfig.NewInstallationInfoAvailable to {0}.", "TRUE");
            }

            SetNewInstallationInfoAvailable();
        }

        /// <summary>
        /// Casts the client back to the concrete type built in the constructor and runs its catalog
        /// update on the calling thread, not the maintenance thread; exceptions reach the caller.
        /// </summary>
        public void RunUpdateCatalog()
        {
            if (logger.IsInfoEnabled)
            {
                logger.Info("RunUpdateCatalog - begin");
            }
            EndpointSecurityPandaClient psc = endpointSecurityClient as EndpointSecurityPandaClient;
            psc.UpdateCatalog();
            if (logger.IsInfoEnabled)
            {
                logger.Info("RunUpdateCatalog - end");
            }
        }

        private bool CheckRAM()
        {
            return true;
        }

        /// <summary>
        /// Total physical memory in bytes, read through a wrapper whose ullTotalPhys field matches
        /// the Windows GlobalMemoryStatusEx structure; TestGetRam converts the result to MB.
        /// </summary>
        private ulong GetRAM()
        {
            //get RAM in bytes
            PinvokeGlobalMemStatEx winMem = new PinvokeGlobalMemStatEx();
            ulong totalMemInBytes = winMem.GetMemDetails().ullTotalPhys;

            return totalMemInBytes;
        }

        #region Exchange config item get/set handlers

        /// <summary>
        /// Static accessors over AV1Config that match the delegate shapes above, so the string
        /// helper can read and write the Exchange user and password; they keep no state of their
        /// own.
        /// </summary>
        static string GetExchangeUser()
        {
            return AV1Config.Instance.ExchangeUser;
        }

        static void SetExchangeUser(string value)
        {
            AV1Config.Instance.ExchangeUser = value;
        }

        static string GetExchangePassword()
        {
            return AV1Config.Instance.ExchangePassword;
        }

        static void SetExchangePassword(string value)
        {
            AV1Config.Instance.ExchangePassword = value;
        }

        #endregion
    }
}
