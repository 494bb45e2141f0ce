/*
 * Collects hardware and operating system details into a SysInfo, using WMI and the System.IO drive
 * API, and writes it as sysinfo.json into the crash data directory. Each section runs in its own
 * try block, so a failed query is logged as a warning and only its SysInfo member stays unset.
 * Each section is also wrapped in a Benchmark scope keyed by the class it queries. WmiQuery turns
 * the public property names of a target class into the select column list, runs the query and
 * fills one new instance per result through PopulateObject. The drives section joins two WMI
 * association classes to link each fixed drive letter to a physical drive.
 */
using Garnorex.Reporter.CP2077.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

using Garnorex.Reporter.CP2077.Helpers;

namespace Garnorex.Reporter.CP2077.Preparation
{
    internal static class SystemInformationCollector
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(SystemInformationCollector));

        /// <summary>
        /// The columns come from the public properties of T, so adding a property to a Wmi* class
        /// adds it to the query. For WmiWin32PhysicalMemory, for example, the builder receives a
        /// list such as 'Capacity, Description, Manufacturer, ...'.
        /// </summary>
        private static List<T> WmiQuery<T>(Func<string, string> queryBuilder, ManagementScope managementScope = null)
            where T : new()
        {
            // Sets a 5-second timeout on the enumeration options passed to the searcher.
            var enumerationOptions = new EnumerationOptions
            {
                Timeout = TimeSpan.FromSeconds(5)
            };

            var queryPropertyNames = typeof(T).GetProperties().Select(p => p.Name).ToArray();
            var queryPropertyNamesStr = string.Join(", ", queryPropertyNames);
            var query = queryBuilder(queryPropertyNamesStr);

            Logger.Trace("WMI Query: " + query);

            // A null scope falls back to a default-constructed ManagementScope. Only the
            // MSFT_PhysicalDisk query passes its own namespace.
            using (var search = managementScope != null
                ? new ManagementObjectSearcher(managementScope, new ObjectQuery(query), enumerationOptions)
                : new ManagementObjectSearcher(new ManagementScope(), new ObjectQuery(query), enumerationOptions))
            using (var collection = search.Get())
            {
                // Each result gets a fresh T through the new() constraint, which is then filled by
                // matching property names.
                return collection.OfType<ManagementObject>()
                    .Select(obj => ManagementObjectExtensions.PopulateObject(obj, new T()))
                    .ToList();
            }
        }
        /// <summary>
        /// Fills a SysInfo one section at a time and then writes it. Serialization and file errors
        /// are not caught here, so they reach the caller.
        /// </summary>
        public static void AddSystemInformation(DirectoryInfo crashDataDir)
        {
            var totalTimer = System.Diagnostics.Stopwatch.StartNew();

            var performanceDict = new Dictionary<string, long>();

            var sysInfo = new SysInfo();

            try
            {
                // Records the root of the entry assembly's location, for example 'C:\' for an
                // executable on drive C. A null entry assembly throws here, and the catch logs it.
                sysInfo.ProductPathRoot = Path.GetPathRoot(System.Reflection.Assembly.GetEntryAssembly().Location);
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve product path root information.");
            }

            try
            {
                using (Benchmark.Start("Win32_Processor", performanceDict))
                {
                    sysInfo.Processors =
                        WmiQuery<WmiWin32Processor>(cols => $"select {cols} from Win32_Processor", null);
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve processor information.");
            }

            try
            {
                using (Benchmark.Start("Win32_PhysicalMemory", performanceDict))
                {
                    sysInfo.MemoryBanks = WmiQuery<WmiWin32PhysicalMemory>(cols => $"select {cols} from Win32_PhysicalMemory", null);

                    foreach (var memoryBank in sysInfo.MemoryBanks)
                    {
                        // Sums bank capacities in bytes and counts a null Capacity as 0, so two 8
                        // GiB banks give 17179869184. If the query throws, MemoryBanks stays null
                        // and the total stays 0.
                        sysInfo.TotalPhysicalMemory += memoryBank.Capacity ?? 0;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve physical memory information.");
            }

            try
            {
                using (Benchmark.Start("Win32_VideoController", performanceDict))
                {
                    sysInfo.VideoControllers =
                        WmiQuery<WmiWin32VideoController>(
                            cols => $"select {cols} from Win32_VideoController", null);
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve video controller information.");
            }

            try
            {
                using (Benchmark.Start("Win32_OperatingSystem", performanceDict))
                {
                    // Only the first operating system row is kept; an empty result leaves
                    // OperatingSystem null.
                    sysInfo.OperatingSystem =
                        WmiQuery<WmiWin32OperatingSystem>(cols => $"select {cols} from Win32_OperatingSystem", null)
                            .FirstOrDefault();
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve operating system information.");
            }

            try
            {
                using (Benchmark.Start("Win32_DiskDrive", performanceDict))
                {
                    sysInfo.DiskDrives =
                        WmiQuery<WmiWin32DiskDrive>(cols => $"select {cols} from Win32_DiskDrive");
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve disk drives information.");
            }

            try
            {
                using (Benchmark.Start("MSFT_PhysicalDisk", performanceDict))
                {
                    // MSFT_PhysicalDisk is queried in the storage namespace rather than the
                    // default scope, so an explicit scope is passed.
                    sysInfo.PhysicalDisks =
                        WmiQuery<WmiMSFTPhysicalDisk>(
                            cols => $"select {cols} from MSFT_PhysicalDisk",
                            new ManagementScope(@"\\.\root\microsoft\windows\storage"));
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve physical disks information.");
            }

            try
            {
                Dictionary<string, string> associations;

                using (Benchmark.Start("Drives", performanceDict))
                {
                    // A failure in the association lookup, such as a duplicate or missing
                    // dictionary key, skips this whole section and leaves Drives null.
                    associations = GetLogicalDiskToPhysicalDiskAssociations();

                    // Only fixed drives are listed. Here an unqualified DriveInfo means this
                    // namespace's serialized class, so the live API must stay written as
                    // System.IO.DriveInfo. A name such as 'C:\' is trimmed to 'C:' to match the
                    // association keys, and a drive with no match gets a null
                    // PhysicalDiskDeviceId.
                    sysInfo.Drives = System.IO.DriveInfo.GetDrives()
                        .Where(d => d.DriveType == System.IO.DriveType.Fixed)
                        .Select(d => new DriveInfo
                        {
                            Name = d.Name,
                            PhysicalDiskDeviceId = associations.TryGetValue(d.Name.TrimEnd('\\'),
                                out var physicalDiskDeviceId)
                                ? physicalDiskDeviceId
                                : null,

                            AvailableFreeSpace = d.AvailableFreeSpace,
                            TotalFreeSpace = d.TotalFreeSpace,
                            TotalSize = d.TotalSize,
                            DriveFormat = d.DriveFormat
                        })
                        .ToList();
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "Could not retrieve drives information.");
            }

            // Serializes by data contract, so only [DataMember] members are written. Members left
            // null by failed sections appear as null in the JSON.
            var serializer = new DataContractJsonSerializer(sysInfo.GetType());

            // FileMode.Create replaces any earlier sysinfo.json, and ReadWrite sharing lets others
            // open the file while it is being written.
            using (var fs = File.Open(Path.Combine(crashDataDir.FullName, "sysinfo.json"), FileMode.Create,
                FileAccess.Write,
                FileShare.ReadWrite))
            {
                serializer.WriteObject(fs, sysInfo);
                totalTimer.Stop();
            }
        }
        /// <summary>
        /// Maps logical disk ids such as 'C:' to physical drive ids such as '\\.\PHYSICALDRIVE0' by
        /// joining two association classes on the partition path.
        /// </summary>
        private static Dictionary<string, string> GetLogicalDiskToPhysicalDiskAssociations()
        {
            Dictionary<string, string> diskDriveToDiskPartition;
            using (var searcher = new ManagementObjectSearcher(
                    "select Antecedent, Dependent from Win32_DiskDriveToDiskPartition"))
            using (var collection = searcher.Get())
            {
                // Keys the map by partition path (Dependent), with the disk drive path
                // (Antecedent) as the value. ToDictionary throws on a duplicate key.
                diskDriveToDiskPartition = collection
                    .OfType<ManagementObject>()
                    .Select(o =>
                        new
                        {
                            Antecedent = (string)o.Properties["Antecedent"].Value,
                            Dependent = (string)o.Properties["Dependent"].Value
                        })
                    .ToDictionary(o => o.Dependent, o => o.Antecedent);
            }

            // converts: "DeviceID=\"\\\\.\\PHYSICALDRIVE0\"" to "\\\\.\\PHYSICALDRIVE0" (later to "\\.\PHYSICALDRIVE0")
            Dictionary<string, string> logicalDiskToDiskDrive;
            using (var searcher = new ManagementObjectSearcher(
                    "select Antecedent, Dependent from Win32_LogicalDiskToPartition"))
            using (var collection = searcher.Get())
            {
                // Each logical disk's partition path is looked up in the first map by exact string
                // match, so a path missing from that map throws. Split('=')[1] takes the text
                // between the first and second '=', and Trim removes the quotes, so a Dependent
                // ending in DeviceID="C:" gives the key 'C:'.
                logicalDiskToDiskDrive = collection
                    .OfType<ManagementObject>()
                    .Select(o =>
                        new
                        {
                            Antecedent = (string)o.Properties["Antecedent"].Value,
                            Dependent = (string)o.Properties["Dependent"].Value
                        })
                    .ToDictionary(o => o.Dependent.Split('=')[1].Trim('"'),
                        o => diskDriveToDiskPartition[o.Antecedent].Split('=')[1].Trim('"').Replace(@"\\", @"\"));
            }

            return logicalDiskToDiskDrive;
        }

    }

    internal static class ManagementObjectExtensions
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(ManagementObjectExtensions));

        /// <summary>
        /// Converts a ManagementObject to the specified .NET type.
        /// </summary>
        public static T PopulateObject<T>(this ManagementObject managementObject, T targetObject)
        {
            // Uses the runtime type of targetObject, so a derived instance is filled through its
            // own properties.
            var type = targetObject.GetType();

            // Copies each WMI property onto the public property of the same name by reflection. A
            // missing property, or a value the property cannot take, is logged and skipped, so one
            // bad column does not lose the rest of the object.
            foreach (var property in managementObject.Properties)
            {
                try
                {
                    // The lookup is by exact, case-sensitive name, so a C# property binds only
                    // when its spelling matches the WMI column.
                    var probableProperty = type.GetProperty(property.Name);

                    if (probableProperty != null)
                    {
                        // The value is set as WMI returns it; a value the property type cannot
                        // hold throws, and the catch below logs it.
                        probableProperty.SetValue(targetObject, property.Value, null);
                    }
                    else
                    {
                        Logger.Warn($"Could not find property '{type.FullName}.{property.Name}'.");
                    }
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception, $"Could not bind value of '{property.Name}'.");
                }
            }

            return targetObject;
        }
    }

    /// <summary>
    /// Root object of sysinfo.json; Version defaults to 2 and is serialized with the other members.
    /// </summary>
    [DataContract]
    internal class SysInfo
    {
        [DataMember]
        public int Version { get; set; } = 2;

        [DataMember]
        public List<WmiWin32Processor> Processors { get; set; }

        [DataMember]
        public List<WmiWin32PhysicalMemory> MemoryBanks { get; set; }

        /// <summary>
        /// Sum of the MemoryBanks capacities in bytes, computed in AddSystemInformation rather than
        /// read from WMI.
        /// </summary>
        [DataMember]
        public ulong TotalPhysicalMemory { get; set; }

        [DataMember]
        public List<WmiWin32VideoController> VideoControllers { get; set; }

        [DataMember]
        public WmiWin32OperatingSystem OperatingSystem { get; set; }

        [DataMember]
        public List<WmiWin32DiskDrive> DiskDrives { get; set; }

        [DataMember]
        public List<WmiMSFTPhysicalDisk> PhysicalDisks { get; set; }

        [DataMember]
        public List<DriveInfo> Drives { get; set; }

        [DataMember]
        public string ProductPathRoot { get; set; }
    }

    /// <summary>
    /// Property names serve both as WMI column names and as JSON keys, and nullable types let
    /// values that WMI leaves out stay null.
    /// </summary>
    [DataContract]
    internal class WmiWin32Processor
    {
        [DataMember]
        public ushort? AddressWidth { get; set; }

        [DataMember]
        public ushort? Architecture { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public uint? CurrentClockSpeed { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public ushort? Family { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public uint? MaxClockSpeed { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public uint? NumberOfCores { get; set; }

        [DataMember]
        public uint? NumberOfLogicalProcessors { get; set; }

        [DataMember]
        public string Status { get; set; }
    }

    /// <summary>
    /// Columns of Win32_PhysicalMemory; Capacity feeds SysInfo.TotalPhysicalMemory.
    /// </summary>
    [DataContract]
    internal class WmiWin32PhysicalMemory
    {
        [DataMember]
        public ulong? Capacity { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string PartNumber { get; set; }

        [DataMember]
        public uint? Speed { get; set; }
    }

    /// <summary>
    /// Columns of Win32_VideoController; DriverDate is typed as string, so it holds whatever string
    /// WMI returns.
    /// </summary>
    [DataContract]
    internal class WmiWin32VideoController
    {
        [DataMember]
        public string AdapterDACType { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public uint? CurrentBitsPerPixel { get; set; }

        [DataMember]
        public uint? CurrentHorizontalResolution { get; set; }

        [DataMember]
        public uint? CurrentRefreshRate { get; set; }

        [DataMember]
        public uint? CurrentVerticalResolution { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public string DriverDate { get; set; }

        [DataMember]
        public string DriverVersion { get; set; }

        [DataMember]
        public string InstalledDisplayDrivers { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Status { get; set; }

        [DataMember]
        public string VideoProcessor { get; set; }
    }

    /// <summary>
    /// Columns of Win32_OperatingSystem; only the first row returned is stored in SysInfo.
    /// </summary>
    [DataContract]
    internal class WmiWin32OperatingSystem
    {
        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string CodeSet { get; set; }

        [DataMember]
        public string CountryCode { get; set; }

        [DataMember]
        public short? CurrentTimeZone { get; set; }

        [DataMember]
        public string Locale { get; set; }

        [DataMember]
        public string OSArchitecture { get; set; }

        [DataMember]
        public uint? OSLanguage { get; set; }

        [DataMember]
        public ushort? OSType { get; set; }

        [DataMember]
        public string Version { get; set; }
    }

    /// <summary>
    /// Columns of Win32_DiskDrive, queried through the default scope.
    /// </summary>
    [DataContract]
    internal class WmiWin32DiskDrive
    {
        [DataMember]
        public uint? BytesPerSector { get; set; }

        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string DeviceID { get; set; }

        [DataMember]
        public string FirmwareRevision { get; set; }

        [DataMember]
        public uint? Index { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public ulong? Size { get; set; }

        [DataMember]
        public string Status { get; set; }
    }

    /// <summary>
    /// Columns of MSFT_PhysicalDisk, queried in the storage namespace; coded fields such as BusType
    /// and MediaType stay as raw numbers.
    /// </summary>
    [DataContract]
    internal class WmiMSFTPhysicalDisk
    {
        [DataMember]
        public ulong? AllocatedSize { get; set; }

        [DataMember]
        public ushort? BusType { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string FriendlyName { get; set; }

        [DataMember]
        public ushort? HealthStatus { get; set; }

        [DataMember]
        public ushort? MediaType { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public ulong? Size { get; set; }

        [DataMember]
        public uint? SpindleSpeed { get; set; }
    }

    /// <summary>
    /// A serialized drive entry filled from System.IO.DriveInfo rather than from WMI. The space and
    /// size values are in bytes, and PhysicalDiskDeviceId is null when no association matched.
    /// </summary>
    [DataContract]
    internal class DriveInfo
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PhysicalDiskDeviceId { get; set; }

        [DataMember]
        public long TotalFreeSpace { get; set; }

        [DataMember]
        public string DriveFormat { get; set; }

        [DataMember]
        public long TotalSize { get; set; }

        [DataMember]
        public long AvailableFreeSpace { get; set; }
    }
}
