/*
 * Holds the fixed lookup tables used to configure endpoint antivirus jobs. These are a whitelist
 * of accepted job file names, lists pairing profile setting keys with slash-separated paths into
 * job XML, and switches that turn protection areas into file names, root element names, job IDs
 * and message text. One instance is created eagerly, and the static constructor fills the
 * whitelist once, before any member can be reached, so isValidConfigFileName works from the first
 * call. getFileName picks a file name from a ConfigType and FileType pair, while getPandaJobID and
 * getConfigApplyErrorMessage go the other way and classify a file name by its suffix. Each
 * populate method builds and returns a fresh list on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.branovik.agent.framework;
using PAdminSDK;
using log4net;
using log4net.Config;
using EndpointSecurity;

namespace EndpointSecurity
{
    /// <summary>
    /// Sealed singleton. The private constructor allows no outside instances, and it holds no
    /// per-instance state, so every instance method gives the same answer for the same input.
    /// </summary>
    public sealed class EndPointSecurityConfigurationData
    {
        /// <summary>
        /// Chooses which family of file names getFileName uses. WORKSTATION and SERVER defer to
        /// FileType, while SCAN ignores FileType entirely.
        /// </summary>
        public enum ConfigType
        {
            WORKSTATION,
            SERVER,
            SCAN
        };

        /// <summary>
        /// Protection areas. getConfigFileRootName and getFileNameWorkStation map all seven, but
        /// getFileNameServer distinguishes only SCAN, FILE and NETSECURE.
        /// </summary>
        public enum FileType
        {
            MAIL,
            FILE,
            SCAN,
            HTTP,
            CONTENT,
            ANTISPAM,
            NETSECURE
        }

        /// <summary>
        /// Field initializers run in textual order before the static constructor body. This
        /// instance is therefore built while validConfigFileNames is still null, which is fine only
        /// because the private constructor touches nothing.
        /// </summary>
        static private readonly EndPointSecurityConfigurationData instance = new EndPointSecurityConfigurationData();
        /// <summary>
        /// Filled once by the static constructor and never cleared. Its contents decide what
        /// isValidConfigFileName accepts.
        /// </summary>
        static private readonly List<String> validConfigFileNames = new List<String>();
        /// <summary>
        /// Wraps the log4net logger named "EndpointSecurity.Configuration", so any log4net
        /// configuration aimed at that logger name controls where its output goes.
        /// </summary>
        static public AgentLog ConfigLogger = new AgentLog(LogManager.GetLogger("EndpointSecurity.Configuration"));

        /// <summary>
        /// The runtime runs this once, before the first use of Instance or any other static member,
        /// so the whitelist is complete before anyone can query it.
        /// </summary>
        static EndPointSecurityConfigurationData()
        {
            // populateConfigFileData only appends. Calling it again from elsewhere in the assembly
            // would add duplicate entries, which leaves lookups unchanged but grows the list.
            populateConfigFileData();
        }

        private EndPointSecurityConfigurationData(){}

        /// <summary>
        /// Always returns the single eagerly built object from the static field.
        /// </summary>
        static public EndPointSecurityConfigurationData Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Builds the whitelist, 29 entries in all. The AVNT-prefixed names are the ones
        /// getFileNameServer returns and the AVTC-prefixed names the ones getFileNameWorkStation
        /// returns; a group of unprefixed names follows.
        /// </summary>
        internal static void populateConfigFileData()
        {
            // Seven job names; these same seven suffixes are the ones getPandaJobID and
            // getConfigApplyErrorMessage recognise.
            validConfigFileNames.Add("AVNT.JOB_OASFILES.xml");
            validConfigFileNames.Add("AVNT.JOB_OASEMN.xml");
            validConfigFileNames.Add("AVNT.JOB_HTTP.xml");
            validConfigFileNames.Add("AVNT.JOB_PMTE_CS.xml");
            validConfigFileNames.Add("AVNT.JOB_PMTE_ASH.xml");
            validConfigFileNames.Add("AVNT.JOB_ODS.xml");
            validConfigFileNames.Add("AVNT.JOB_CPOINT.xml");
            
            validConfigFileNames.Add("AVTC.JOB_OASFILES.xml");
            validConfigFileNames.Add("AVTC.JOB_OASEMN.xml");
            validConfigFileNames.Add("AVTC.JOB_HTTP.xml");
            validConfigFileNames.Add("AVTC.JOB_PMTE_CS.xml");
            validConfigFileNames.Add("AVTC.JOB_PMTE_ASH.xml");
            validConfigFileNames.Add("AVTC.JOB_ODS.xml");
            validConfigFileNames.Add("AVTC.JOB_CPOINT.xml");

            // OSSHIELD and OSGLOBAL are accepted here, but getPandaJobID has no branch for them
            // and returns INVALIDJOB, and getConfigApplyErrorMessage gives its final fallback
            // text.
            validConfigFileNames.Add("AVNT.JOB_OSSHIELD.xml");
            validConfigFileNames.Add("AVNT.JOB_OSGLOBAL.xml");

            validConfigFileNames.Add("AVTC.JOB_OSSHIELD.xml");
            validConfigFileNames.Add("AVTC.JOB_OSGLOBAL.xml");

            // Only these two unprefixed names carry the .xml extension. Because matching is exact,
            // "JOB_HTTP.xml" passes while "JOB_ODS.xml" does not, though the bare "JOB_ODS" below
            // does.
            validConfigFileNames.Add("JOB_HTTP.xml");
            validConfigFileNames.Add("JOB_PMTE_CS.xml");
            // Bare names without .xml pass the whitelist, yet getPandaJobID maps them to
            // INVALIDJOB because every suffix it tests ends in .xml.
            validConfigFileNames.Add("JOB_OASFILES");
            validConfigFileNames.Add("JOB_OASEMN");
            validConfigFileNames.Add("JOB_HTTP");
            validConfigFileNames.Add("JOB_PMTE_CS");
            validConfigFileNames.Add("JOB_PMTE_ASH");
            validConfigFileNames.Add("JOB_ODS");
            validConfigFileNames.Add("JOB_OSSHIELD");
            validConfigFileNames.Add("JOB_OSGLOBAL");
            validConfigFileNames.Add("JOB_CPOINT");
        }

        /// <summary>
        /// Exact, case-sensitive, whole-string match using List.Contains and default string
        /// equality. For example, "AVTC.JOB_ODS.xml" returns true, while "avtc.job_ods.xml" or a
        /// full path ending in that name returns false. Null returns false because the list holds
        /// no null entry.
        /// </summary>
        public bool isValidConfigFileName(string fname)
        {
            if (validConfigFileNames.Contains(fname))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pairs workstation profile keys with element paths inside the job XML. Keys are the left
        /// string and paths the right, in insertion order. The paths span several files, chosen by
        /// their first segment: FileResident, ContentShield, AntiSpam, MailResidentConfig and HTTP
        /// correspond to the OASFILES, PMTE_CS, PMTE_ASH, OASEMN and HTTP files that
        /// getFileNameWorkStation returns.
        /// </summary>
        internal IList<KeyValuePair<string, string>> populateWorkStationItems()
        {
            IList<KeyValuePair<string, string>> configValueList = new List<KeyValuePair<string, string>>();

            //File Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.enableAntivirusProtection", "/FileResident/Active"));
            // Several key names differ from their path segments (scannedExtensions maps to
            // ScanAll), so trust the path, not the key, when locating the XML element.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.scanCompressedFiles", "/FileResident/ScanCompressed"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.scannedExtensions", "/FileResident/Extensions/ScanAll"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.scanOfficeFiles", "/FileResident/Extensions/ScanOfficeFiles"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.excludedItems", "/FileResident/Exclusions/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.scanNetworkDrives", "/FileResident/General/NETWORKDrives"));
            // detectAndEliminateSpyware maps to Malware/DeleteSpySoftware, whereas the key
            // deleteSpyware below maps to FirstActionNew/Action, so these two keys cross over in
            // wording.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectAndEliminateSpyware", "/FileResident/Malware/DeleteSpySoftware"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectAndEliminateDialers", "/FileResident/Malware/DetectDialers"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectHoaxes", "/FileResident/Malware/DetectHoax"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectAndEliminateJokes", "/FileResident/Malware/DetectJokes"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectHackingToolsAndSendToQuarantine", "/FileResident/Malware/DetectHackingTools"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.detectPrivateDataTheft", "/FileResident/Malware/DetectSecurityRisks"));
            // FirstAction and SecondAction are separate elements, each with its own Action child:
            // the first applies when a virus is found and the second when disinfection fails.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.actionTakenWhenVirusIsFound", "/FileResident/FirstAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.actionTakenWhenDisinfectionFailed", "/FileResident/SecondAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.deleteSpyware", "/FileResident/FirstActionNew/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.actionTakenHeuristic", "/FileResident/Heuristic/HeuristicAction"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.sensitivityLevel", "/FileResident/Heuristic/SensitivityLevel"));
            // Both desktop-alert keys live under LocalAlert, with Active being the on/off flag and
            // IgnoreTrackingCookies the cookie exception.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.enableDesktopWarning", "/FileResident/LocalAlert/Active"));            
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.noWarningIfMaliciousCookiesDetected", "/FileResident/LocalAlert/IgnoreTrackingCookies"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.phishingSettings", "/FileResident/Phishing/PhishingAction"));

            //Content Filtering Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.enableContentFiltering", "/ContentShield/Active"));
            // Each of the three content filters has an Active flag and a separate Action path.
            // MIMEControl is the inconsistent-format filter and ScanDoubleExtensions the
            // multiple-extension filter.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.enableFilteringOnFilesWithDangerousExtensions", "/ContentShield/DangerousExtensions/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.enableFilteringOnFilesWithInconsistentFormat", "/ContentShield/MIMEControl/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.enableFilteringOnFilesWithMultipleExtensions", "/ContentShield/ScanDoubleExtensions/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.actionTakenForInconsistentFormat", "/ContentShield/MIMEControl/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.actionTakenForDangerousExtensions", "/ContentShield/DangerousExtensions/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.actionTakenForMultipleExtensions", "/ContentShield/ScanDoubleExtensions/Action"));

            //AntiSpam Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.enableAntiSpamProtection", "/AntiSpam/Active"));
            // The ActiveExclusions and ActiveInclusions flags pair with the Exclusions and
            // Inclusions element lists added in the widget block at the end.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.actionTaken", "/AntiSpam/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.excludeAddressesAndDomains", "/AntiSpam/ActiveExclusions"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.deleteEmailsFromCertainDomains", "/AntiSpam/ActiveInclusions"));

            //Mail/InstantMessage Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.enableMailProtection", "/MailResidentConfig/MailResident/Active"));
            // Mail paths start at MailResidentConfig with MailResident beneath it, although
            // getConfigFileRootName(MAIL) returns "MailResident", which here is the second
            // segment.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.mailProtectionMessageScanType", "/MailResidentConfig/MailResident/ActiveOExchangeOnly"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.instantMessagingScanCompressedFiles", "/MailResidentConfig/MailResident/ScanCompressed"));
            // The instant-messaging switch uses the workstationAntivirus key prefix and sits in
            // the mail file, not in a file of its own.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.enableInstantMessagingProtection", "/MailResidentConfig/MailResident/ActiveInstantMessagery"));           

            //HTTP Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.enableHttpProtection", "/HTTP/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.httpProtectionScanCompressedFiles", "/HTTP/ScanCompressed"));

            //Double Source List Widgets
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.foldersToExclude.doubleSourceList", "/FileResident/Exclusions/Directories/Directory"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.filesToExclude.doubleSourceList", "/FileResident/Exclusions/Files/Archive"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.extensionsToExclude.doubleSourceList", "/FileResident/Exclusions/Extensions/Extension"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntivirus.extensionWidget.doubleSourceList", "/FileResident/Extensions/ExtList/Extension"));
            // This path includes a FilesFilter segment before ScanDoubleExtensions, unlike the
            // flag path /ContentShield/ScanDoubleExtensions/Active above, so the whitelist and the
            // flag are at different depths.
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.doubleExtensionWidget.doubleSourceList", "/ContentShield/FilesFilter/ScanDoubleExtensions/WhiteList/ElementName"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationContentFilter.dangerousExtensionWidget.doubleSourceList", "/ContentShield/DangerousExtensions/Exclusions/ElementName"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.excludeAddressesAndDomainsWidget.doubleSourceList", "/AntiSpam/Exclusions/ElementName"));
            configValueList.Add(new KeyValuePair<string, string>("profile.workstationAntiSpam.domainsWidget.doubleSourceList", "/AntiSpam/Inclusions/ElementName"));
            // A new list is created on every call, so a caller can modify the result without
            // affecting later calls.
            return configValueList;
        }

        /// <summary>
        /// Server counterpart, covering only file protection. The paths match the workstation
        /// file-protection pairs except for the master flag, which is ActiveAntiviralModule here
        /// instead of Active, and the keys use the serverAntivirus prefix.
        /// </summary>
        internal IList<KeyValuePair<string, string>> populateServerItems()
        {
            IList<KeyValuePair<string, string>> configValueList = new List<KeyValuePair<string, string>>();
            //File Protection pairs
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.enableAntivirusProtection", "/FileResident/ActiveAntiviralModule"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.scanCompressedFiles", "/FileResident/ScanCompressed"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.scannedExtensions", "/FileResident/Extensions/ScanAll"));
           configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.scanOfficeFiles", "/FileResident/Extensions/ScanOfficeFiles"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.excludedItems", "/FileResident/Exclusions/Active"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.scanNetworkDrives", "/FileResident/General/NETWORKDrives"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectAndEliminateSpyware", "/FileResident/Malware/DeleteSpySoftware"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectAndEliminateDialers", "/FileResident/Malware/DetectDialers"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectHoaxes", "/FileResident/Malware/DetectHoax"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectAndEliminateJokes", "/FileResident/Malware/DetectJokes"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectHackingToolsAndSendToQuarantine", "/FileResident/Malware/DetectHackingTools"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.detectPrivateDataTheft", "/FileResident/Malware/DetectSecurityRisks"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.actionTakenWhenVirusIsFound", "/FileResident/FirstAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.actionTakenWhenDisinfectionFailed", "/FileResident/SecondAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.deleteSpyware", "/FileResident/FirstActionNew/Action"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.actionTakenHeuristic", "/FileResident/Heuristic/HeuristicAction"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.sensitivityLevel", "/FileResident/Heuristic/SensitivityLevel"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.enableDesktopWarning", "/FileResident/LocalAlert/Active"));            
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.noWarningIfMaliciousCookiesDetected", "/FileResident/LocalAlert/IgnoreTrackingCookies"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.phishingSettings", "/FileResident/Phishing/PhishingAction"));
            
            //Double Source List Widgets
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.foldersToExclude.doubleSourceList", "/FileResident/Exclusions/Directories/Directory"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.filesToExclude.doubleSourceList", "/FileResident/Exclusions/Files/Archive"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.extensionsToExclude.doubleSourceList", "/FileResident/Exclusions/Extensions/Extension"));
            configValueList.Add(new KeyValuePair<string, string>("profile.serverAntivirus.extensionWidget.doubleSourceList", "/FileResident/Extensions/ExtList/Extension"));
            return configValueList;
        }

        /// <summary>
        /// On-demand scan pairs. The keys are short names without a profile prefix, and every path
        /// starts at /Scanner, the root that getConfigFileRootName(SCAN) returns.
        /// </summary>
        internal IList<KeyValuePair<string, string>> populateOnDemandScanItems()
        {
            IList<KeyValuePair<string, string>> configValueList = new List<KeyValuePair<string, string>>();

            configValueList.Add(new KeyValuePair<string, string>("system", "/Scanner/WhatToAnalyze/System"));
            configValueList.Add(new KeyValuePair<string, string>("allHDs", "/Scanner/WhatToAnalyze/AllHDs"));
            configValueList.Add(new KeyValuePair<string, string>("mail", "/Scanner/WhatToAnalyze/Mail"));
            configValueList.Add(new KeyValuePair<string, string>("scanCompressedFiles", "/Scanner/ScanCompressedFiles"));
            configValueList.Add(new KeyValuePair<string, string>("usePermanentExclusions", "/Scanner/UsePermanentExclusions"));
            configValueList.Add(new KeyValuePair<string, string>("detectSpySoftware", "/Scanner/Malware/DetectSpySoftware"));
            // Keys are matched as written: this key is detectDailers, while its path segment is
            // DetectDialers.
            configValueList.Add(new KeyValuePair<string, string>("detectDailers", "/Scanner/Malware/DetectDialers"));
            configValueList.Add(new KeyValuePair<string, string>("detectJokes", "/Scanner/Malware/DetectJokes"));
            configValueList.Add(new KeyValuePair<string, string>("detectHackingTools", "/Scanner/Malware/DetectHackingTools"));
            // Scanner actions are nested under Malware/Actions, whereas the resident file job
            // keeps FirstAction directly under FileResident.
            configValueList.Add(new KeyValuePair<string, string>("firstAction", "/Scanner/Malware/Actions/FirstAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("secondAction", "/Scanner/Malware/Actions/SecondAction/Action"));
            configValueList.Add(new KeyValuePair<string, string>("deleteSpySoftware", "/Scanner/Malware/DeleteSpySoftware"));
            configValueList.Add(new KeyValuePair<string, string>("heuristicActive", "/Scanner/Advanced/Heuristic/Active"));
            configValueList.Add(new KeyValuePair<string, string>("sensitivityLevel", "/Scanner/Advanced/Heuristic/SensitivityLevel"));
            // Heuristic and CPU charge control both sit under Advanced, each with its own Active
            // flag.
            configValueList.Add(new KeyValuePair<string, string>("CPUChargeControlActive", "/Scanner/Advanced/CPUChargeControl/Active"));            
            
            return configValueList;
        }

        /// <summary>
        /// Chooses a file name by configuration kind. For example, (SERVER, MAIL) goes to
        /// getFileNameServer and falls to its default, "AVNT.JOB_OASFILES.xml", while (SCAN, FILE)
        /// returns "AVTC.JOB_ODS.xml" without looking at FileType.
        /// </summary>
        public string getFileName(ConfigType cType, FileType fType)
        {
            switch (cType)
            {
                case ConfigType.WORKSTATION:
                    return getFileNameWorkStation(fType);
                case ConfigType.SERVER:
                    return getFileNameServer(fType);
                case ConfigType.SCAN:
                    // SCAN always yields the AVTC on-demand file. The AVNT on-demand file is
                    // reached only through SERVER with FileType.SCAN.
                    return "AVTC.JOB_ODS.xml";
                // Reached only by an integer cast to ConfigType outside the three defined values;
                // it gives the same result as SCAN.
                default:
                    return "AVTC.JOB_ODS.xml";
            }
        }

        /// <summary>
        /// Only SCAN, FILE and NETSECURE have distinct server files. MAIL, HTTP, CONTENT and
        /// ANTISPAM all fall to the default and receive the file-protection name, with no error
        /// raised.
        /// </summary>
        public string getFileNameServer(FileType fType)
        {
            switch (fType)
            {
                case FileType.SCAN:
                    return "AVNT.JOB_ODS.xml";
                case FileType.FILE:
                    return "AVNT.JOB_OASFILES.xml";
                case FileType.NETSECURE:
                    return "AVNT.JOB_CPOINT.xml";
                default:
                    return "AVNT.JOB_OASFILES.xml";
            }
        }

        /// <summary>
        /// Every FileType member has its own AVTC file here, so the default is hit only by integer
        /// values outside the enum.
        /// </summary>
        public string getFileNameWorkStation(FileType fType)
        {
            switch (fType)
            {
                case FileType.MAIL:
                    return "AVTC.JOB_OASEMN.xml";
                case FileType.ANTISPAM:
                    return "AVTC.JOB_PMTE_ASH.xml";
                case FileType.CONTENT:  
                    return "AVTC.JOB_PMTE_CS.xml";
                case FileType.HTTP:
                    return "AVTC.JOB_HTTP.xml";
                case FileType.SCAN:
                    return "AVTC.JOB_ODS.xml";
                case FileType.FILE:
                    return "AVTC.JOB_OASFILES.xml";
                case FileType.NETSECURE:
                    return "AVTC.JOB_CPOINT.xml";
                default:
                    return "AVTC.JOB_OASFILES.xml";
            }
        }

        /// <summary>
        /// Returns the root element name used in the job XML for each area. Unlike the file-name
        /// methods, an undefined value throws instead of falling back.
        /// </summary>
        public string getConfigFileRootName(FileType fType)
        {
            switch (fType)
            {
                case FileType.MAIL:
                   return "MailResident";
                case FileType.ANTISPAM:
                   return "AntiSpam";
                case FileType.CONTENT:
                   return "ContentShield";
                case FileType.HTTP:
                   return "HTTP";
                case FileType.SCAN:
                    return "Scanner";
                case FileType.FILE:
                    return "FileResident";
                case FileType.NETSECURE:
                   // NETSECURE's root "CPoint" has no corresponding path in any populate list
                   // shown.
                   return "CPoint";
                default:
                    // Throws the base System.Exception type, so a caller must catch Exception
                    // itself to handle this case.
                    throw new Exception("Invalid Configuration Type supplied");
            }
        }

        /// <summary>
        /// Classifies by suffix only, using a case-insensitive current-culture comparison. It
        /// ignores the AVNT or AVTC prefix and any directory part, so "C:\cfg\avnt.job_ods.xml"
        /// returns JOBODS. A null argument throws, because EndsWith is called on it directly.
        /// </summary>
        public JobID getPandaJobID(string pandaConfigFilename)
        {
            // None of the seven suffixes is a suffix of another, so the order of these tests does
            // not change the result.
            if (pandaConfigFilename.EndsWith("JOB_OASFILES.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBOASFILES;
            }
            else if (pandaConfigFilename.EndsWith("JOB_OASEMN.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBOASEMN;
            }
            else if (pandaConfigFilename.EndsWith("JOB_HTTP.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBHTTP;
            }
            else if (pandaConfigFilename.EndsWith("JOB_PMTE_CS.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBPMTECS;
            }
            else if (pandaConfigFilename.EndsWith("JOB_PMTE_ASH.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBPMTEASH;
            }
            else if (pandaConfigFilename.EndsWith("JOB_ODS.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBODS;
            }
            else if (pandaConfigFilename.EndsWith("JOB_CPOINT.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return JobID.JOBCPOINT;
            }
            // Reached by the OSSHIELD and OSGLOBAL files, by bare names without .xml, and by
            // anything else unmatched.
            return JobID.INVALIDJOB;
        }

        /// <summary>
        /// Uses the same suffix chain as getPandaJobID to produce a label for a file; if a job
        /// suffix is added there, it needs a matching branch here too.
        /// </summary>
        public string getConfigApplyErrorMessage(string pandaConfigFilename)
        {
            if (pandaConfigFilename.EndsWith("JOB_OASFILES.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for File Protection";
            }
            else if (pandaConfigFilename.EndsWith("JOB_OASEMN.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for Mail Protection";
            }
            else if (pandaConfigFilename.EndsWith("JOB_HTTP.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for HTTP Protection";
            }
            else if (pandaConfigFilename.EndsWith("JOB_PMTE_CS.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for Content Filtering Protection";
            }
            else if (pandaConfigFilename.EndsWith("JOB_PMTE_ASH.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for AntiSpam Protection";
            }
            else if (pandaConfigFilename.EndsWith("JOB_ODS.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for OnDemand Scan";
            }
            else if (pandaConfigFilename.EndsWith("JOB_CPOINT.xml", StringComparison.CurrentCultureIgnoreCase))
            {
                return "Configuration file for NetworkSecure";
            }
            // The fallback label covers every unmatched name, including OSSHIELD, OSGLOBAL and
            // bare names without .xml.
            return "Configuration file for TruPrevent";
        }

        /// <summary>
        /// Turns a ConfigReturn code into display text. A code with no case here, including any
        /// member added to ConfigReturn later, reaches the default and is shown as "Executed
        /// successfully".
        /// </summary>
        public string getConfigErrorString(ConfigReturn returnCode)
        {
            switch (returnCode)
            {
                case ConfigReturn.ACCESSDENIED:
                    return "AdminSecure error.";
                case ConfigReturn.APPLYTOPCINPROGRESS:
                    // This text explains an apply that was refused because the communications
                    // agent was running.
                    return "Communications Agent running - Endpoint Security Core cannot apply the configuration changes.";
                case ConfigReturn.ERRORFROMCOREFUNCTION:
                    return "Generic error";
                case ConfigReturn.FILEERROR:
                    return "Error accessing the configuration file";
                case ConfigReturn.INVALIDFILECONTENT:
                    return "The configuration file is invalid";
                case ConfigReturn.INVALIDFILEPATH:
                    return "Invalid configuration file path";
                case ConfigReturn.INTERFACE_NOT_AVAILABLE:
                    return "Interface not available";
                case ConfigReturn.INVALIDJOBID:
                    return "Unknown job, invalid jobID parameter";
                case ConfigReturn.OK:
                    return "Executed successfully";
                case ConfigReturn.PLUGINERROR:
                    return "Error accessing the plugin or the address of one of its functions.";
                case ConfigReturn.PPCTOPCFILENOTFOUND:
                    return "Could not find configuration file";
                // The same text as OK, so output alone cannot tell success apart from an unlisted
                // code.
                default:
                    return "Executed successfully";
            }
        }
    }
}
