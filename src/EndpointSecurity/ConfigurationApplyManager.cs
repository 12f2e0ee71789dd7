using System;
using System.IO;
using com.branovik.agent.framework;
using dradaria.agent.framework.util;
using log4net;
using PAdminSDK;
using PandaInterface;

namespace EndpointSecurity
{
    /// <summary>
    /// Applies configuration files to the product, one at a time, on its own worker thread.
    /// </summary>
    public class ConfigurationApplyManager
    {
        /// <summary>
        /// One queued configuration file.
        /// </summary>
        class ApplyRequest
        {
            public string Directory;
            public string FileName;
            public string Xml;
            public EndpointSecurityErrorTypes ErrorType;
        }

        private static readonly ConfigurationApplyManager instance = new ConfigurationApplyManager();
        private static AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(ConfigurationApplyManager)));

        private TriggeredThreadUsingDelegates worker;
        private object workerLock = new object();
        private bool workerStarted;

        private ConfigurationApplyManager()
        {
            worker = new TriggeredThreadUsingDelegates("ConfigurationApplyManager");
            worker.Logger = logger;
            worker.MaxQueueSize = 0;
            worker.ExecuteTask += DoApply;
        }

        public static ConfigurationApplyManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Queues the XML to be written as fileName under directory and applied.
        /// </summary>
        public void Apply(string directory, string fileName, string xml, EndpointSecurityErrorTypes errorType)
        {
            ApplyRequest request = new ApplyRequest();
            request.Directory = directory;
            request.FileName = fileName;
            request.Xml = xml;
            request.ErrorType = errorType;
            lock (workerLock)
            {
                if (!workerStarted)
                {
                    worker.Start();
                    workerStarted = true;
                }
                worker.Enqueue(request);
            }
        }

        /// <summary>
        /// Stops the worker once the queued files have been applied.
        /// </summary>
        public void Shutdown()
        {
            lock (workerLock)
            {
                worker.Stop();
                workerStarted = false;
            }
        }

        private void DoApply(object arg)
        {
            ApplyRequest request = (ApplyRequest)arg;
            EndPointSecurityConfigurationData data = EndPointSecurityConfigurationData.Instance;
            if (!data.isValidConfigFileName(request.FileName))
            {
                if (logger.IsErrorEnabled)
                {
                    logger.ErrorFormat("Invalid configuration file name: {0}", request.FileName);
                }
                return;
            }

            string folder = Path.Combine(Path.Combine(Utility.GetTempFolder(), "EndpointSecurityConfig"), request.Directory);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, request.FileName);
            File.WriteAllText(path, request.Xml);

            ConfigReturn code = Panda.ApplyConfiguration(data.getPandaJobID(path), path);
            if (code == ConfigReturn.OK)
            {
                if (logger.IsInfoEnabled)
                {
                    logger.InfoFormat("Configuration applied: {0}", path);
                }
                EndpointSecurityMaintenance.Instance.NewConfigurationUpdateAvailable = true;
            }
            else
            {
                string message = data.getConfigApplyErrorMessage(request.FileName) + ": " + data.getConfigErrorString(code);
                if (logger.IsErrorEnabled)
                {
                    logger.Error(message);
                }
                ErrorManager.Instance.NoteError(ErrorManager.ContextType.Maintenance, new EndpointSecurityException(request.ErrorType, message));
            }
        }
    }
}
