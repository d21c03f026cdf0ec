/*
 * Reads hardware identity through WMI (BIOS manufacturer and version, system model and product
 * UUID), plus the machine name from Environment. Each WMI method reads only the first instance its
 * query returns and returns an empty string when the query returns none.
 */
using System;
using System.Management;

namespace BrariZo.Device
{
    public static class DeviceInfoManager
    {
        public static string GetManufacturer()
        {
            // The loop returns on its first pass, so only the first BIOS instance is read.
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_BIOS")))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Get() refreshes the object's properties before the value is read.
                    queryObj.Get();

                    return queryObj["Manufacturer"].ToString();
                }
            }

            return string.Empty;
        }

        public static string GetDeviceVersion()
        {
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_BIOS")))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    queryObj.Get();

                    return queryObj["Version"].ToString();
                }
            }

            return string.Empty;

        }

        /// <summary>
        /// The model comes from Win32_ComputerSystem rather than from the BIOS class.
        /// </summary>
        public static string GetDeviceModel()
        {
            using (var searcher = new ManagementObjectSearcher(new SelectQuery("SELECT * FROM Win32_ComputerSystem")))
            {
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    queryObj.Get();

                    return queryObj["Model"].ToString();
                }
            }

            return string.Empty;

        }

        public static string GetDeviceName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Takes the UUID of the first Win32_ComputerSystemProduct instance; both the searcher and
        /// the result collection are disposed on return.
        /// </summary>
        public static string GetDeviceId()
        {
            using var mbs = new ManagementObjectSearcher("Select * From Win32_ComputerSystemProduct");
            using ManagementObjectCollection mbsList = mbs.Get();

            string id = "";
            foreach (ManagementObject mo in mbsList)
            {
                id = mo.GetPropertyValue("UUID").ToString();
                break;
            }

            return id;
        }
    }
}
