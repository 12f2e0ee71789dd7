// Stand-in for the Panda management SDK (PAdminSDK) and the protection products it drives.
// The "machine" is plain files under a root folder: env PADMINSDK_ROOT, else <temp>/PAdminSDK,
// read on each call. A user or a test arranges the machine by making files there:
//   Bin/, Bin/uninstall                    SDK installed, with its uninstaller
//   Products/<ProductID>, .uninstall       installed product (holds its timestamp) and its uninstaller
//   Exchange                               Exchange server present: "2003" (EIS65) or "2007" (IMS65)
//   ThirdPartyAV/<name>                    third-party AV product (read-only = cannot be uninstalled)
//   PavReport/, Quarantine/, ExchangeQuarantine/, Config/, catalog, reportsdir
using System;
using System.IO;
using System.Xml;

namespace PAdminSDK
{
    public enum ProductID { NONE, AV1, IMS65, EIS65 }

    public enum JobID { INVALIDJOB, JOBOASFILES, JOBOASEMN, JOBHTTP, JOBPMTECS, JOBPMTEASH, JOBODS, JOBCPOINT }

    public enum ConfigReturn
    {
        OK, ACCESSDENIED, APPLYTOPCINPROGRESS, ERRORFROMCOREFUNCTION, FILEERROR, INVALIDFILECONTENT,
        INVALIDFILEPATH, INTERFACE_NOT_AVAILABLE, INVALIDJOBID, PLUGINERROR, PPCTOPCFILENOTFOUND
    }

    /// <summary>
    /// Entry points of the management SDK. Failures throw InvalidOperationException.
    /// </summary>
    public static class AdminSDK
    {
        /// <summary>
        /// The path of a file or folder of the machine.
        /// </summary>
        static string At(string name)
        {
            string root = Environment.GetEnvironmentVariable("PADMINSDK_ROOT");
            if (String.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "PAdminSDK");
            }
            return Path.Combine(root, name);
        }

        static string ProductFile(ProductID id)
        {
            return Path.Combine(At("Products"), id.ToString());
        }

        static void RequireSDK()
        {
            if (GetInstallDir() == null)
            {
                throw new InvalidOperationException("The management SDK is not installed.");
            }
        }

        /// <summary>
        /// SDK install directory, or null when the SDK is not installed.
        /// </summary>
        public static string GetInstallDir()
        {
            return Directory.Exists(At("Bin")) ? At("Bin") : null;
        }

        public static void InstallSDK()
        {
            Directory.CreateDirectory(At("Bin"));
            File.WriteAllText(Path.Combine(At("Bin"), "uninstall"), "SDK uninstaller");
        }

        public static void UninstallSDK()
        {
            if (!File.Exists(Path.Combine(At("Bin"), "uninstall")))
            {
                throw new InvalidOperationException("SDK uninstaller not found in " + At("Bin"));
            }
            Directory.Delete(At("Bin"), true);
        }

        public static void UpdateCatalog()
        {
            RequireSDK();
            File.WriteAllText(At("catalog"), DateTime.Now.ToString("o"));
        }

        public static void SetReportsDirectory(string dir)
        {
            Directory.CreateDirectory(At(""));
            File.WriteAllText(At("reportsdir"), dir);
        }

        /// <summary>
        /// Checks the job and the file, then copies the file into the Config folder.
        /// </summary>
        public static ConfigReturn ApplyConfiguration(JobID job, string path)
        {
            if (GetInstallDir() == null)
            {
                return ConfigReturn.INTERFACE_NOT_AVAILABLE;
            }
            if (job == JobID.INVALIDJOB)
            {
                return ConfigReturn.INVALIDJOBID;
            }
            if (!File.Exists(path))
            {
                return ConfigReturn.PPCTOPCFILENOTFOUND;
            }
            try
            {
                new XmlDocument().Load(path);
            }
            catch (XmlException)
            {
                return ConfigReturn.INVALIDFILECONTENT;
            }
            Directory.CreateDirectory(At("Config"));
            File.Copy(path, Path.Combine(At("Config"), Path.GetFileName(path)), true);
            return ConfigReturn.OK;
        }

        public static bool IsProductInstalled(ProductID id)
        {
            return id != ProductID.NONE && File.Exists(ProductFile(id));
        }

        public static int GetProductTimestamp(ProductID id)
        {
            if (!IsProductInstalled(id))
            {
                throw new InvalidOperationException("Product " + id + " is not installed.");
            }
            return Int32.Parse(File.ReadAllText(ProductFile(id)).Trim());
        }

        /// <summary>
        /// Installs a product; nothing reboots here, whatever allowReboot says.
        /// </summary>
        public static void InstallProduct(ProductID id, int timestamp, bool allowReboot)
        {
            RequireSDK();
            Directory.CreateDirectory(At("Products"));
            File.WriteAllText(ProductFile(id), timestamp.ToString());
            File.WriteAllText(ProductFile(id) + ".uninstall", id + " uninstaller");
            Directory.CreateDirectory(At("PavReport"));
            Directory.CreateDirectory(id == ProductID.AV1 ? GetQuarantineDirectory() : GetExchangeQuarantineDirectory());
        }

        /// <summary>
        /// Installs the Exchange product that matches this system's Exchange server.
        /// </summary>
        public static void InstallExchangeProduct(string user, string password)
        {
            if (String.IsNullOrEmpty(user) || String.IsNullOrEmpty(password))
            {
                throw new InvalidOperationException("Exchange install needs a user and a password.");
            }
            ProductID id = GetSystemProductIDForExchange();
            if (id == ProductID.NONE)
            {
                throw new InvalidOperationException("No Exchange server found.");
            }
            InstallProduct(id, (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds, false);
        }

        public static void UninstallProduct(ProductID id)
        {
            string uninstaller = ProductFile(id) + ".uninstall";
            if (!File.Exists(uninstaller))
            {
                throw new InvalidOperationException("Uninstaller for " + id + " not found: " + uninstaller);
            }
            File.Delete(ProductFile(id));
            File.Delete(uninstaller);
        }

        /// <summary>
        /// EIS65 for an Exchange 2003 server, IMS65 for 2007, NONE when there is no Exchange.
        /// </summary>
        public static ProductID GetSystemProductIDForExchange()
        {
            string file = At("Exchange");
            if (!File.Exists(file))
            {
                return ProductID.NONE;
            }
            switch (File.ReadAllText(file).Trim())
            {
                case "2003":
                    return ProductID.EIS65;
                case "2007":
                    return ProductID.IMS65;
                default:
                    return ProductID.NONE;
            }
        }

        public static string GetQuarantineDirectory()
        {
            return At("Quarantine");
        }

        public static string GetExchangeQuarantineDirectory()
        {
            return At("ExchangeQuarantine");
        }

        public static string[] GetThirdPartyAVProducts()
        {
            if (!Directory.Exists(At("ThirdPartyAV")))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(At("ThirdPartyAV"));
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetFileName(files[i]);
            }
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        /// <summary>
        /// False when the product is not there or cannot be removed (a read-only file).
        /// </summary>
        public static bool UninstallThirdPartyAV(string name)
        {
            string file = Path.Combine(At("ThirdPartyAV"), name);
            if (!File.Exists(file) || (File.GetAttributes(file) & FileAttributes.ReadOnly) != 0)
            {
                return false;
            }
            File.Delete(file);
            return true;
        }
    }
}
