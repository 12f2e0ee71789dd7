/*
 * Stores two error thresholds for each EndpointSecurityErrorTypes value: one for install time and
 * one for maintenance time. ESErrorConfig keeps each threshold as its own int field marked with
 * ConfigurationItem. It calls Load once in its private constructor and is reached only through the
 * static Instance. Its indexer pairs the two fields for a key into a fresh ErrorThreshold, which
 * callers read through Install and Maintenance. ErrorThreshold also implements IXmlSerializable
 * and stores its two values as an array of named key/value pairs in which position, not name,
 * carries the meaning.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using com.branovik.agent.framework;
using com.branovik.agent.framework.Configuration;
using log4net;

namespace EndpointSecurity
{
    /// <summary>
    /// Represents an object to hold an errors threshold context for the Endpoint Security plug-in.
    /// Used as value in a Dictionary in ESErrorConfig, with different error types for key.
    /// </summary>
    [Serializable]
    public class ErrorThreshold : IXmlSerializable
    {
        /// <summary>
        /// Stays 0 when the object is built by the parameterless constructor or read from an empty
        /// element.
        /// </summary>
        private int install;
        private int maintenance;

        public int Install
        {
            get { return install; }
        }

        public int Maintenance
        {
            get { return maintenance; }
        }

        /// <summary>
        /// Default constructor for XML serialization.
        /// </summary>
        public ErrorThreshold() { }

        public ErrorThreshold(int install, int maintenance)
        {
            this.install = install;
            this.maintenance = maintenance;
        }

        #region IXmlSerializable Members

        /// <summary>
        /// Returns null, the usual IXmlSerializable answer when no schema is supplied.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Captured before Read, because after advancing, the reader no longer sits on the
            // wrapper element, and an empty element has no end tag to consume later.
            bool isEmpty = reader.IsEmptyElement;
            reader.Read();

            if (isEmpty)
            {
                // Empty element: both values keep what they already hold, which is 0 for a freshly
                // constructed object.
                return;
            }
                        
            // Built with the same array type that WriteXml serializes, so the pairs written there
            // read back here.
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableKeyValuePair<string, int>[]),
                                                         new System.Type[] { typeof(SerializableKeyValuePair<string, int>) });
                                    
            SerializableKeyValuePair<string, int>[] kvps = serializer.Deserialize(reader) as SerializableKeyValuePair<string, int>[];
            
            // Values are taken by position, not by key: index 0 is Install and index 1 is
            // Maintenance, matching the order WriteXml adds them. An array with fewer than two
            // entries throws IndexOutOfRangeException.
            install        = kvps[0].Value;
            maintenance    = kvps[1].Value;

            // Consumes the wrapper's end tag so the reader is left after this element, as the
            // caller of ReadXml expects.
            reader.ReadEndElement();
        }

        /// <summary>
        /// The enclosing element is written by the caller, so only the pair array goes inside it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableKeyValuePair<string, int>[]),
                                                         new System.Type[] { typeof(SerializableKeyValuePair<string, int>) });

            List<SerializableKeyValuePair<string, int>> list = new List<SerializableKeyValuePair<string, int>>();
            // Names only label the output; ReadXml ignores them and depends on Install being added
            // before Maintenance.
            list.Add(new SerializableKeyValuePair<string, int>("Install",       install));
            list.Add(new SerializableKeyValuePair<string, int>("Maintenance",   maintenance));

            serializer.Serialize(writer, list.ToArray());
        }

        #endregion
    }

    /// <summary>
    /// The error config class for the Endpoint Security plug-in..
    /// </summary>
    [ConfigurationFile("ESErrorConfig.xml", "../config")]
    public class ESErrorConfig : ConfigurationFile
    {
        /// <summary>
        /// This will keep track of failed downloads of a resource.
        /// </summary>
        [ConfigurationItem("Threshold for Download errors at install time.")]
        private int Download_Install = 5;

        [ConfigurationItem("Threshold for CatalogUpdate errors at install time.")]
        private int CatalogUpdate_Install = 5;

        /// <summary>
        /// Fields without an initializer start at 0 before Load runs.
        /// </summary>
        [ConfigurationItem("Threshold for InstallSDK errors at install time.")]
        private int InstallSDK_Install;

        [ConfigurationItem("Threshold for UninstallSDK errors at install time.")]
        private int UninstallSDK_Install;

        [ConfigurationItem("Threshold for ThirdPartyAV errors at install time.")]
        private int ThirdPartyAV_Install;

        [ConfigurationItem("Threshold for InstallEndpointSecurityProtection errors at install time.")]
        private int InstallEndpointSecurityProtection_Install;

        [ConfigurationItem("Threshold for UninstallEndpointSecurityProtection errors at install time.")]
        private int UninstallEndpointSecurityProtection_Install;

        [ConfigurationItem("Threshold for InstallExchangeProtection errors at install time.")]
        private int InstallExchangeProtection_Install;

        [ConfigurationItem("Threshold for Uninstall errors at install time.")]
        private int UninstallExchangeProtection_Install;

        [ConfigurationItem("Threshold for SignatureUpdate errors at install time.")]
        private int SignatureUpdate_Install;

        [ConfigurationItem("Threshold for SignatureUpdateExchange errors at install time.")]
        private int SignatureUpdateExchange_Install;

        [ConfigurationItem("Threshold for ProfileApplication errors at install time.")]
        private int ProfileApplication_Install;

        [ConfigurationItem("Threshold for ProfileApplicationExchange errors at install time.")]
        private int ProfileApplicationExchange_Install;

        [ConfigurationItem("Threshold for PandaAPI errors at install time.")]
        private int PandaAPI_Install;

        /// <summary>
        /// Maintenance defaults can differ from install ones; for example, Download starts at 5 for
        /// install and 24 for maintenance.
        /// </summary>
        [ConfigurationItem("Threshold for Download errors at maintenance time.")]
        private int Download_Maintenance = 24;

        [ConfigurationItem("Threshold for CatalogUpdate errors at maintenance time.")]
        private int CatalogUpdate_Maintenance = 24;

        [ConfigurationItem("Threshold for InstallSDK errors at maintenance time.")]
        private int InstallSDK_Maintenance;

        [ConfigurationItem("Threshold for UninstallSDK errors at maintenance time.")]
        private int UninstallSDK_Maintenance;

        [ConfigurationItem("Threshold for ThirdPartyAV errors at maintenance time.")]
        private int ThirdPartyAV_Maintenance;

        [ConfigurationItem("Threshold for InstallEndpointSecurityProtection errors at maintenance time.")]
        private int InstallEndpointSecurityProtection_Maintenance;

        [ConfigurationItem("Threshold for UninstallEndpointSecurityProtection errors at maintenance time.")]
        private int UninstallEndpointSecurityProtection_Maintenance;

        [ConfigurationItem("Threshold for InstallExchangeProtection errors at maintenance time.")]
        private int InstallExchangeProtection_Maintenance;

        [ConfigurationItem("Threshold for Uninstall errors at maintenance time.")]
        private int UninstallExchangeProtection_Maintenance;

        /// <summary>
        /// SignatureUpdate starts at 0 for install but 3 for maintenance, and the same holds for
        /// SignatureUpdateExchange and PandaAPI.
        /// </summary>
        [ConfigurationItem("Threshold for SignatureUpdate errors at maintenance time.")]
        private int SignatureUpdate_Maintenance = 3;

        [ConfigurationItem("Threshold for SignatureUpdateExchange errors at maintenance time.")]
        private int SignatureUpdateExchange_Maintenance = 3;

        [ConfigurationItem("Threshold for ProfileApplication errors at maintenance time.")]
        private int ProfileApplication_Maintenance;

        [ConfigurationItem("Threshold for ProfileApplicationExchange errors at maintenance time.")]
        private int ProfileApplicationExchange_Maintenance;

        [ConfigurationItem("Threshold for PandaAPI errors at maintenance time.")]
        private int PandaAPI_Maintenance = 3;


        /// <summary>
        /// Built by the static field initializer, so Load has run before Instance first returns the
        /// object.
        /// </summary>
        private static readonly ESErrorConfig instance = new ESErrorConfig();
        private static AgentLog logger = new AgentLog(LogManager.GetLogger(typeof(ESErrorConfig)));

        public static ESErrorConfig Instance
        {
            get { return instance; }
        }       

        /// <summary>
        /// Field initializers run before this body, so any field that Load leaves unchanged keeps
        /// the default shown on its declaration.
        /// </summary>
        private ESErrorConfig()
        {
            Load();
        }


        /// <summary>
        /// Each get builds a new ErrorThreshold from the two fields for the key. For example,
        /// Download with the defaults gives Install 5 and Maintenance 24.
        /// </summary>
        public ErrorThreshold this[EndpointSecurityErrorTypes key]
        {
            get
            {
                switch (key)
                {
                case EndpointSecurityErrorTypes.Download:
                    return new ErrorThreshold(Download_Install, Download_Maintenance);

                case EndpointSecurityErrorTypes.CatalogUpdate:
                    return new ErrorThreshold(CatalogUpdate_Install, CatalogUpdate_Maintenance);

                case EndpointSecurityErrorTypes.InstallSDK:
                    return new ErrorThreshold(InstallSDK_Install,
                                              InstallSDK_Maintenance);

                case EndpointSecurityErrorTypes.UninstallSDK:
                    return new ErrorThreshold(UninstallSDK_Install,
                                              UninstallSDK_Maintenance);

                case EndpointSecurityErrorTypes.ThirdPartyAV:
                    return new ErrorThreshold(ThirdPartyAV_Install,
                                              ThirdPartyAV_Maintenance);

                // The enum member name is used as declared; it maps to the
                // InstallEndpointSecurityProtection fields.
                case EndpointSecurityErrorTypes.InstallEndointSecurityProtection:
                    return new ErrorThreshold(InstallEndpointSecurityProtection_Install,
                                              InstallEndpointSecurityProtection_Maintenance);

                case EndpointSecurityErrorTypes.UninstallEndpointSecurityProtection:
                    return new ErrorThreshold(UninstallEndpointSecurityProtection_Install,
                                              UninstallEndpointSecurityProtection_Maintenance);

                case EndpointSecurityErrorTypes.InstallExchangeProtection:
                    return new ErrorThreshold(InstallExchangeProtection_Install,
                                              InstallExchangeProtection_Maintenance);

                case EndpointSecurityErrorTypes.UninstallExchangeProtection:
                    return new ErrorThreshold(UninstallExchangeProtection_Install,
                                              UninstallExchangeProtection_Maintenance);

                case EndpointSecurityErrorTypes.SignatureUpdate:
                    return new ErrorThreshold(SignatureUpdate_Install,
                                              SignatureUpdate_Maintenance);

                case EndpointSecurityErrorTypes.SignatureUpdateExchange:
                    return new ErrorThreshold(SignatureUpdateExchange_Install,
                                              SignatureUpdateExchange_Maintenance);

                case EndpointSecurityErrorTypes.ProfileApplication:
                    return new ErrorThreshold(ProfileApplication_Install,
                                              ProfileApplication_Maintenance);

                case EndpointSecurityErrorTypes.ProfileApplicationExchange:
                    return new ErrorThreshold(ProfileApplicationExchange_Install,
                                              ProfileApplicationExchange_Maintenance);

                // PandaAPIOrUnknown reads the PandaAPI fields.
                case EndpointSecurityErrorTypes.PandaAPIOrUnknown:
                    return new ErrorThreshold(PandaAPI_Install,
                                              PandaAPI_Maintenance);

                default:
                    // Any value with no case, such as an int cast to the enum, is logged and
                    // yields 0 for both contexts.
                    if (logger.IsErrorEnabled)
                    {
                        logger.ErrorFormat("ESErrorConfig indexer - undhandled key: {0}", key);
                    }
                    return new ErrorThreshold(0, 0);
                }
            }
        }
    }
}
