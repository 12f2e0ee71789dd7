using System;
using System.Collections.Generic;
using System.Xml;
using com.branovik.agent.framework;
using EndpointSecurity.ContentFiltering;

namespace EndpointSecurity
{
    /// <summary>
    /// Receives the profile config items of EndPointSecurityConfigurationData, keeps their values
    /// and, once the product is installed, writes each item's job file and applies it.
    /// </summary>
    public static class EndPointSecurityConfiguration
    {
        /// <summary>
        /// Where one config item goes: the job file and the path in it.
        /// </summary>
        class ConfigItem
        {
            public string FileName;
            public string Directory;
            public string Path;
            public string Value;
        }

        private const string DOUBLE_SOURCE_LIST_SUFFIX = ".doubleSourceList";

        private static AgentLog logger = EndPointSecurityConfigurationData.ConfigLogger;
        private static Dictionary<string, ConfigItem> items = new Dictionary<string, ConfigItem>();
        private static List<string> keys = new List<string>();
        private static object itemsLock = new object();

        /// <summary>
        /// Registers every workstation, server and on-demand scan profile key with the agent.
        /// </summary>
        public static void RegisterConfigItems()
        {
            EndPointSecurityConfigurationData data = EndPointSecurityConfigurationData.Instance;
            RegisterConfigItems(EndPointSecurityConfigurationData.ConfigType.WORKSTATION, data.populateWorkStationItems());
            RegisterConfigItems(EndPointSecurityConfigurationData.ConfigType.SERVER, data.populateServerItems());
            RegisterConfigItems(EndPointSecurityConfigurationData.ConfigType.SCAN, data.populateOnDemandScanItems());
        }

        private static void RegisterConfigItems(EndPointSecurityConfigurationData.ConfigType cType, IList<KeyValuePair<string, string>> list)
        {
            EndPointSecurityConfigurationData data = EndPointSecurityConfigurationData.Instance;
            foreach (KeyValuePair<string, string> pair in list)
            {
                ConfigItem item = new ConfigItem();
                item.Directory = cType.ToString();
                item.FileName = data.getFileName(cType, GetFileType(pair.Value));
                item.Path = pair.Value;
                lock (itemsLock)
                {
                    keys.Add(pair.Key);
                    items[pair.Key] = item;
                }
                AgentConfigManager.RegisterConfigItem(pair.Key, OnConfigItemChanged);
            }
        }

        /// <summary>
        /// The file type whose root name is a segment of the path.
        /// </summary>
        private static EndPointSecurityConfigurationData.FileType GetFileType(string path)
        {
            List<string> segments = new List<string>(path.Split('/'));
            foreach (EndPointSecurityConfigurationData.FileType fType in Enum.GetValues(typeof(EndPointSecurityConfigurationData.FileType)))
            {
                if (segments.Contains(EndPointSecurityConfigurationData.Instance.getConfigFileRootName(fType)))
                {
                    return fType;
                }
            }
            throw new ArgumentException("No configuration file for path " + path);
        }

        /// <summary>
        /// Keeps the value and, when the product is installed, applies the item's whole file.
        /// </summary>
        private static void OnConfigItemChanged(string key, string value)
        {
            ConfigItem changed;
            lock (itemsLock)
            {
                changed = items[key];
                changed.Value = value;
            }
            if (logger.IsInfoEnabled)
            {
                logger.InfoFormat("OnConfigItemChanged: New {0} received: {1}.", key, value);
            }
            if (AV1Config.Instance.EndpointSecurityInstallationStatus == EndpointSecurityInstallationStatus.Installed)
            {
                ApplyFile(changed.Directory, changed.FileName);
            }
        }

        /// <summary>
        /// Applies every file that has values and, when the Exchange product is installed, the
        /// Exchange content filter.
        /// </summary>
        public static void ReApplyConfigurationAfterInstall()
        {
            List<string> applied = new List<string>();
            lock (itemsLock)
            {
                foreach (string key in keys)
                {
                    ConfigItem item = items[key];
                    string file = item.Directory + "/" + item.FileName;
                    if (item.Value != null && !applied.Contains(file))
                    {
                        applied.Add(file);
                        ApplyFile(item.Directory, item.FileName);
                    }
                }
            }

            if (Exchange.Exchange.IsInstalled())
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(new Exchange.ExchangeConfigurationDataContentFiltering().GetXML());
                new ModifyExtensionList().Modify(doc);
                ConfigurationApplyManager.Instance.Apply(Exchange.ExchangeConfigurationDataContentFiltering.DIR,
                    Exchange.ExchangeConfigurationDataContentFiltering.FILE_NAME + ".xml", doc.OuterXml,
                    EndpointSecurityErrorTypes.ProfileApplicationExchange);
            }
        }

        /// <summary>
        /// Builds the XML of one job file from the values of its items and queues it: the root is
        /// the paths' first segment, elements are made along each path, and a double source list
        /// gives one element per comma-separated item.
        /// </summary>
        private static void ApplyFile(string directory, string fileName)
        {
            XmlDocument doc = new XmlDocument();
            lock (itemsLock)
            {
                foreach (string key in keys)
                {
                    ConfigItem item = items[key];
                    if (item.Value == null || item.Directory != directory || item.FileName != fileName)
                    {
                        continue;
                    }
                    string[] segments = item.Path.Trim('/').Split('/');
                    if (doc.DocumentElement == null)
                    {
                        doc.AppendChild(doc.CreateElement(segments[0]));
                    }
                    XmlElement parent = doc.DocumentElement;
                    for (int i = 1; i < segments.Length - 1; i++)
                    {
                        XmlElement child = parent[segments[i]];
                        if (child == null)
                        {
                            child = (XmlElement)parent.AppendChild(doc.CreateElement(segments[i]));
                        }
                        parent = child;
                    }
                    string last = segments[segments.Length - 1];
                    if (key.EndsWith(DOUBLE_SOURCE_LIST_SUFFIX))
                    {
                        foreach (string value in item.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            parent.AppendChild(doc.CreateElement(last)).InnerText = value;
                        }
                    }
                    else
                    {
                        XmlElement element = parent[last];
                        if (element == null)
                        {
                            element = (XmlElement)parent.AppendChild(doc.CreateElement(last));
                        }
                        element.InnerText = item.Value;
                    }
                }
            }
            ConfigurationApplyManager.Instance.Apply(directory, fileName, doc.OuterXml, EndpointSecurityErrorTypes.ProfileApplication);
        }
    }
}
