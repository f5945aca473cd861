using System;
using System.Runtime.InteropServices;

namespace DownloadControl
{
    internal class Device
    {
        private const string DEVICE_LIBRARY_PATH = "DeviceWrapper.dll";

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "NativeGetDeviceId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAsAttribute(UnmanagedType.LPStr)]
        private static extern string NativeGetDeviceId();

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "isIxtaDorSDCard", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int isIxtaDorSDCard(IntPtr driver);
        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "getDeviceId", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAsAttribute(UnmanagedType.LPWStr)]
        private static extern string getDeviceId(IntPtr driver);

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "setWriteProtect", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int setWriteProtect(IntPtr driver, int enable);

        [DllImport(DEVICE_LIBRARY_PATH, EntryPoint = "getWriteProtectStatus", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int getWriteProtectStatus(IntPtr driver);

        public static bool isIxtaDorSDCard(string driver)
        {
            int result = -1;
            IntPtr driverPtr = Marshal.StringToBSTR(driver);
            try
            {
                result = isIxtaDorSDCard(driverPtr);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
            }
            Marshal.FreeBSTR(driverPtr);
            if (result == 0)
            {
                return true;
            }
            return false;
        }

        public static string getDeviceId()
        {
            string deviceID = NativeGetDeviceId();
            if (!string.IsNullOrEmpty(deviceID))
            {
                return deviceID;
            }
            return "";
        }

        public static string getDeviceId(string driver)
        {
            string deviceID = "";
            IntPtr driverPtr = Marshal.StringToBSTR(driver);
            try
            {
                deviceID = getDeviceId(driverPtr);
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(driverPtr);
            if (!string.IsNullOrEmpty(deviceID))
            {
                return deviceID;
            }
            return "";
        }

        public static bool setWriteProtect(string driver, bool isEnable)
        {
            int success = -1;
            IntPtr driverPtr = Marshal.StringToBSTR(driver);
            try
            {
                if (isEnable)
                {
                    success = setWriteProtect(driverPtr, 1);
                }
                else
                {
                    success = setWriteProtect(driverPtr, 0);
                }
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(driverPtr);
            if (success != 0)
            {
                return false;
            }
            return true;
        }

        public static int getWriteProtectStatus(string driver)
        {
            int result = -1;
            IntPtr driverPtr = Marshal.StringToBSTR(driver);
            try
            {
                result = getWriteProtectStatus(driverPtr);
            }
            catch (Exception ex) { System.Console.WriteLine(ex.ToString()); }
            Marshal.FreeBSTR(driverPtr);
            return result;
        }
    }
}
