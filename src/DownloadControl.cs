/*
 * A COM-visible class that lets a host find a removable drive that passes the native check, size
 * it, read its ids and write-protect state, and write a text file onto it. Most methods forward to
 * Device. The class also implements IObjectSafety and reports both safety flags as supported and
 * enabled. Exceptions are caught and turned into empty strings or false.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DownloadControl
{
    /// <summary>
    /// The GUID must match the interface id the host queries, and the method order defines the
    /// vtable layout.
    /// </summary>
    [ComImport, Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IObjectSafety
    {
        void GetInterfaceSafetyOptions([In] int riid, out int pdwSupportedOptions, out int pdwEnabledOptions);
        void SetInterfaceSafetyOptions([In] int riid, [In] int pdwSupportedOptions, [In] int pdwEnabledOptions);
    }

    /// <summary>
    /// Bit flags that GetInterfaceSafetyOptions combines with OR.
    /// </summary>
    public class IObjectSafetyEnums
    {
        public const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x000000001;
        public const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x000000002;
    }

    /// <summary>
    /// Fixed class id under which this type is registered for COM.
    /// </summary>
    [GuidAttribute("A112A555-33F3-435B-BFF1-2CDE2237625E"), ComVisible(true)]
    public class DownloadControl : IObjectSafety
    {
        public string SayHello()
        {
            return "Welcome to ActiveX";
        }

        /// <summary>
        /// Returns the root name of the first drive that is ready, removable and passes the native
        /// check, such as "E:\". It returns empty if no drive matches or enumeration throws.
        /// </summary>
        public string FindIxtaDorSDCard()
        {
            try
            {
                var drives = DriveInfo.GetDrives();
                foreach (DriveInfo drive in drives)
                {
                    if (drive.IsReady && drive.DriveType == DriveType.Removable && Device.isIxtaDorSDCard(drive.Name))
                    {
                        return drive.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            return "";
        }

        public string GetIxtaDorSDCardType(string drive)
        {
            try
            {
                DriveInfo driveInfo = new DriveInfo(drive);
                // Sizes are bucketed in binary gigabytes: for example, 3,000,000,000 bytes is
                // above 2,147,483,648 and at most 4,294,967,296, so the result is "4GB". Drives
                // larger than 8 GiB, and invalid or not-ready drives that throw, return empty.
                if (driveInfo.TotalSize <= 1024L * 1024L * 1024L)
                {
                    return "1GB";
                }

                if (driveInfo.TotalSize > 1024L * 1024L * 1024L && driveInfo.TotalSize <= 2L * 1024L * 1024L * 1024L)
                {
                    return "2GB";
                }

                if (driveInfo.TotalSize > 2L * 1024L * 1024L * 1024L && driveInfo.TotalSize <= 4L * 1024L * 1024L * 1024L)
                {
                    return "4GB";
                }

                if (driveInfo.TotalSize > 4L * 1024L * 1024L * 1024L && driveInfo.TotalSize <= 8L * 1024L * 1024L * 1024L)
                {
                    return "8GB";
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// The UID is the drive-specific id from the native per-drive overload.
        /// </summary>
        public string GetUID(string drive)
        {
            return Device.getDeviceId(drive);
        }

        public string GetDeviceId()
        {
            return Device.getDeviceId();
        }

        public bool SetWriteProtect(string drive, bool enable)
        {
            return Device.setWriteProtect(drive, enable);
        }

        public int GetWriteProtectStatus(string drive)
        {
            return Device.getWriteProtectStatus(drive);
        }

        /// <summary>
        /// Writes ro only when the resolved path lies on a drive that passes the native check;
        /// returns false otherwise or on any exception.
        /// </summary>
        public bool WriteRightsObject(string savePath, string ro)
        {

            try
            {
                // The path is unescaped first in case it is URL-encoded, then made absolute so
                // that segments like ".." are resolved before the drive test sees it.
                string path = Path.GetFullPath(Uri.UnescapeDataString(savePath));
                // Trimming the separator and adding one back makes the drive prefix end in exactly
                // one separator, so "E:\ro\a.txt" matches drive "E:\".
                if (!Array.Exists(DriveInfo.GetDrives(), drive => path.StartsWith(drive.Name.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) && Device.isIxtaDorSDCard(drive.Name)))
                {
                    return false;
                }
                // Any existing file is overwritten, and Encoding.UTF8 writes a byte-order mark at
                // the start.
                System.IO.File.WriteAllText(path, ro, Encoding.UTF8);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return false;
            }

            return true;
        }

        #region IObjectSafety
        /// <summary>
        /// Both flags are reported as supported and enabled for every riid.
        /// </summary>
        public void GetInterfaceSafetyOptions(int riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
        }

        /// <summary>
        /// Nothing is stored, so later Get calls still return the same flags.
        /// </summary>
        public void SetInterfaceSafetyOptions(int riid, int pdwSupportedOptions, int pdwEnabledOptions)
        {

        }
        #endregion


    }

}
