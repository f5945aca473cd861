/*
 * Wraps functions exported by DeviceWrapper.dll in static methods that take a drive string or no
 * argument. Each drive-based wrapper copies the string into a BSTR, calls the native entry point
 * inside a try/catch that prints any exception to the console, frees the BSTR, and then turns the
 * native result into a managed value. When a call fails, the wrapper returns a default value
 * instead: false, an empty string, or -1.
 */
using System;
using System.Runtime.InteropServices;

namespace DownloadControl
{
    internal class Device
    {
        /// <summary>
        /// Every DllImport below names this library, so all of them load the same native module.
        /// </summary>
        private const string DEVICE_LIBRARY_PATH = "DeviceWrapper.dll";

        /// <summary>
        /// This entry takes no drive and returns an ANSI string, unlike the drive-based entries,
        /// which use Unicode.
        /// </summary>
        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "NativeGetDeviceId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAsAttribute(UnmanagedType.LPStr)]
        private static extern string NativeGetDeviceId();

        /// <summary>
        /// Drive-based entries receive the drive as a raw pointer, so each managed wrapper below
        /// allocates the string and frees it itself.
        /// </summary>
        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "isIxtaDorSDCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int isIxtaDorSDCard(IntPtr drive);
        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "getDeviceId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAsAttribute(UnmanagedType.LPWStr)]
        private static extern string getDeviceId(IntPtr drive);

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "setWriteProtect", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int setWriteProtect(IntPtr drive, int enable);

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "getWriteProtectStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int getWriteProtectStatus(IntPtr drive);

        public static bool isIxtaDorSDCard(string drive)
        {
            // The -1 default remains if the native call throws, so a failed call reads as no
            // match.
            int result = -1;
            IntPtr drivePtr = Marshal.StringToBSTR(drive);
            try
            {
                result = isIxtaDorSDCard(drivePtr);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            // This runs after the catch, so the BSTR is released on both the normal path and the
            // caught-exception path.
            Marshal.FreeBSTR(drivePtr);
            // Native 0 is the match code: a result of 0 gives true, while 1 or the -1 default
            // gives false.
            if (result == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drive-less device id; a null or empty native result comes back as an empty string.
        /// </summary>
        public static string getDeviceId()
        {
            string deviceID = NativeGetDeviceId();
            if (!string.IsNullOrEmpty(deviceID))
            {
                return deviceID;
            }
            return "";
        }

        /// <summary>
        /// Per-drive overload: an exception and a null native result both end as an empty string.
        /// </summary>
        public static string getDeviceId(string drive)
        {
            string deviceID = "";
            IntPtr drivePtr = Marshal.StringToBSTR(drive);
            try
            {
                deviceID = getDeviceId(drivePtr);
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(drivePtr);
            if (!string.IsNullOrEmpty(deviceID))
            {
                return deviceID;
            }
            return "";
        }

        /// <summary>
        /// The native side takes 1 or 0 and returns 0 on success; the -1 default makes an exception
        /// report false.
        /// </summary>
        public static bool setWriteProtect(string drive, bool isEnable)
        {
            int success = -1;
            IntPtr drivePtr = Marshal.StringToBSTR(drive);
            try
            {
                if (isEnable)
                {
                    success = setWriteProtect(drivePtr, 1);
                }
                else
                {
                    success = setWriteProtect(drivePtr, 0);
                }
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(drivePtr);
            if (success != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The native status is passed through unchanged, so -1 appears when the call threw or when
        /// the native side itself returns -1.
        /// </summary>
        public static int getWriteProtectStatus(string drive)
        {
            int result = -1;
            IntPtr drivePtr = Marshal.StringToBSTR(drive);
            try
            {
                result = getWriteProtectStatus(drivePtr);
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(drivePtr);
            return result;
        }
    }
}
