using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using RentaZa.DAQami.Hal.UL.Exceptions;
using Microsoft.Win32.SafeHandles;

namespace RentaZa.DAQami.Hal.UL.Interop
{
    /// <summary>
    /// Contains all of the API calls to the UL for Windows driver
    /// Making changes to this class does not require any regeneration of the interfaces.
    /// </summary>
    public static class UlApi
    {
        /// <summary>
        /// Similar to NULL; indicates a nonexistent item, or a value not 
        /// to be used in some situation.
        /// </summary>
        public const int NOT_USED = -1;

        /// <summary>
        /// Handle of the loaded driver library.
        /// </summary>
        private static IntPtr _ulDll;

        /// <summary>
        /// Invokes the _cbGetConfig delegate.
        /// </summary>
        /// <param name="infoType">The infoType.</param>
        /// <param name="boardNum">The boardNum.</param>
        /// <param name="devNum">The devNum.</param>
        /// <param name="configItem">The configItem.</param>
        /// <param name="configVal">The configVal.</param>
        /// <returns>The error code returned by the driver.</returns>
        private delegate int cbGetConfigP(int infoType, int boardNum, int devNum, int configItem, ref int configVal);
        /// <summary>
        /// Each delegate signature must match the native export in argument count, order and size.
        /// The ref and out parameters are written by the driver.
        /// </summary>
        private static cbGetConfigP _cbGetConfig;

        private delegate int cbSetConfigP(int infoType, int boardNum, int devNum, int configItem, int configVal);
        private static cbSetConfigP _cbSetConfig;

        private delegate int cbGetIOStatusP(int boardNum, ref int status, ref int curCount, ref int curIndex, int functionType);
        private static cbGetIOStatusP _cbGetIOStatus;

        /// <summary>
        /// VBByRefStr passes the managed string as a writable buffer of its current length, and the
        /// driver's text is copied back into it. The caller must pre-size the string, as GetErrMsg
        /// and GetConfigString do.
        /// </summary>
        private delegate int cbGetErrMsgP(int ErrCode, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ErrMsg);
        private static cbGetErrMsgP _cbGetErrMsg;

        private delegate int cbCreateDaqDeviceP(int BdNum, DaqDeviceDescriptor_Struct deviceDescriptor);
        private static cbCreateDaqDeviceP _cbCreateDaqDevice;

        private delegate int cbReleaseDaqDeviceP(int BdNum);
        private static cbReleaseDaqDeviceP _cbReleaseDaqDevice;

        /// <summary>
        /// devInvInfo is raw unmanaged memory that the caller allocates and frees. numberOfDevices
        /// goes in as the buffer capacity and comes back as the number of entries written.
        /// </summary>
        private delegate int cbGetDaqDeviceInventoryP(DaqDeviceInterface interfaceType, IntPtr devInvInfo, ref int numberOfDevices);
        private static cbGetDaqDeviceInventoryP _cbGetDaqDeviceInventory;

        private delegate int cbIgnoreInstaCalP();
        private static cbIgnoreInstaCalP _cbIgnoreInstaCal;

        private delegate int cbGetBoardNumberP(DaqDeviceDescriptor_Struct DaqDeviceDescriptor);
        private static cbGetBoardNumberP _cbGetBoardNumber;

        /// <summary>
        /// The descriptor is filled by the driver and marshalled back as the Pack=1 struct layout.
        /// </summary>
        private delegate int cbGetNetDeviceDescriptorP(string Host, int Port, out DaqDeviceDescriptor_Struct DeviceDescriptor, int Timeout);
        private static cbGetNetDeviceDescriptorP _cbGetNetDeviceDescriptor;

        private delegate int cbGetConfigStringP(int InfoType, int BoardNum, int ItemIndex, int ConfigItem, [MarshalAs(UnmanagedType.VBByRefStr)] ref string ConfigVal, ref int maxConfigLen);
        private static cbGetConfigStringP _cbGetConfigString;

        private delegate int cbSaveConfigP(string fileName);
        private static cbSaveConfigP _cbSaveConfig;

        private delegate int cbFlashLEDP (int boardNum);
        private static cbFlashLEDP _cbFlashLED;

        private delegate int cbDConfigBitP(int boardNum, int portType, int bitNum, int direction);
        private static cbDConfigBitP _cbDConfigBit;

        private delegate int cbDConfigPortP(int boardNum, int portType, int direction);
        private static cbDConfigPortP _cbDConfigPort;

        private delegate int cbAChanInputMode(int boardNum, int chNum, int inputMode);
        private static cbAChanInputMode _cbAChanInputMode;

        private delegate int cbPulseOutStartP(int boardNum, int timerNum, ref double frequency, ref double dutyCycle, uint pulseCount, ref double initialDelay, int idleState, int options);
        private static cbPulseOutStartP _cbPulseOutStart;

        private delegate int cbPulseOutStopP(int boardNum, int timerNum);
        private static cbPulseOutStopP _cbPulseOutStop;

        /// <summary>
        /// Loads the library.
        /// </summary>
        /// <param name="dllName">Name of the DLL.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string dllName);

        /// <summary>
        /// Gets the proc address.
        /// </summary>
        /// <param name="hModule">The h module.</param>
        /// <param name="procName">Name of the proc.</param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Loads the driver and binds every entry point once per process. Callers always hold
        /// _syncRoot, so two threads cannot both see a zero handle and load twice. The delegate
        /// fields stay null until this has run, which is why every public call invokes it first.
        /// </summary>
        private static void Init()
        {
            // A non-zero handle means all delegates below are bound, so later calls skip straight
            // to the driver call.
            if (_ulDll == IntPtr.Zero)
            {
                string sDriverName;
                // check if the process is running as 64bit or 32bit
                if (Environment.Is64BitProcess)
                {
                    sDriverName = "cbw64.dll";

                }
                else
                {
                    sDriverName = "cbw32.dll";
                }

                // LoadLibrary returns zero when the file cannot be found or loaded. That case is
                // turned into DllNotFoundException before any delegate is bound, so _ulDll stays
                // zero and the next call tries again.
                _ulDll = LoadLibrary(sDriverName);
                if (_ulDll == IntPtr.Zero)
                {
                    throw new System.DllNotFoundException("Could not find " + sDriverName);
                }

                // get a delegate to call the cbGetConfig API call.
                _cbGetConfig = GetDelegate<cbGetConfigP>(_ulDll, "cbGetConfig");

                // get a delegate to call the cbSetConfig API call.
                _cbSetConfig = GetDelegate<cbSetConfigP>(_ulDll, "cbSetConfig");

                // get a delegate to call the cbGetIOStatus API call.
                _cbGetIOStatus = GetDelegate<cbGetIOStatusP>(_ulDll, "cbGetIOStatus");

                // get a delegate to call the cbGetErrMsg API call.
                _cbGetErrMsg = GetDelegate<cbGetErrMsgP>(_ulDll, "cbGetErrMsg");

                // get a delegate to call the cbCreateDaqDevice API call.
                _cbCreateDaqDevice = GetDelegate<cbCreateDaqDeviceP>(_ulDll, "cbCreateDaqDevice");

                // get a delegate to call the cbGetDaqDeviceInventory API call.
                _cbGetDaqDeviceInventory = GetDelegate<cbGetDaqDeviceInventoryP>(_ulDll, "cbGetDaqDeviceInventory");

                // get a delegate to call the cbReleaseDaqDevice API call.
                _cbReleaseDaqDevice = GetDelegate<cbReleaseDaqDeviceP>(_ulDll, "cbReleaseDaqDevice");

                // get a delegate to call the cbIgnoreInstaCal API call.
                _cbIgnoreInstaCal = GetDelegate<cbIgnoreInstaCalP>(_ulDll, "cbIgnoreInstaCal");

                // get a delegate to call the cbGetBoardNumber API call.
                _cbGetBoardNumber = GetDelegate<cbGetBoardNumberP>(_ulDll, "cbGetBoardNumber");

                // get a delegate to call the cbGetNetDeviceDescriptor API call.
                _cbGetNetDeviceDescriptor = GetDelegate<cbGetNetDeviceDescriptorP>(_ulDll, "cbGetNetDeviceDescriptor");

                // get a delegate to call the cbGetConfigString API call.
                _cbGetConfigString = GetDelegate<cbGetConfigStringP>(_ulDll, "cbGetConfigString");

                // get a delegate to call the cbSaveConfig API call.
                _cbSaveConfig = GetDelegate<cbSaveConfigP>(_ulDll, "cbSaveConfig");

                // get a delegate to call the cbFlashLED API call.
                _cbFlashLED = GetDelegate<cbFlashLEDP>(_ulDll, "cbFlashLED");

                // get a delegate to call the cbDConfigBit API call.
                _cbDConfigBit = GetDelegate<cbDConfigBitP>(_ulDll, "cbDConfigBit");

                // get a delegate to call the cbDConfigPort API call.
                _cbDConfigPort = GetDelegate<cbDConfigPortP>(_ulDll, "cbDConfigPort");

                // get a delegate to call the cbAChanInputMode API call.
                _cbAChanInputMode = GetDelegate<cbAChanInputMode>(_ulDll, "cbAChanInputMode");

                // get delegates to call the cbPulseOutStart and cbPulseOutStop API calls.
                _cbPulseOutStart = GetDelegate<cbPulseOutStartP>(_ulDll, "cbPulseOutStart");
                _cbPulseOutStop = GetDelegate<cbPulseOutStopP>(_ulDll, "cbPulseOutStop");
            }
        }

        /// <summary>
        /// Turns an exported function of the loaded driver into a callable delegate of type T. T is
        /// constrained only to class, so the delegate check has to be made at run time.
        /// </summary>
        private static T GetDelegate<T>(IntPtr dll, string functionName) where T : class
        {
            // Marshal.GetDelegateForFunctionPointer needs a delegate type. Checking first gives a
            // clear message naming T instead of a marshalling error.
            if (!typeof (T).IsSubclassOf(typeof (Delegate)))
            {
                throw new InvalidOperationException(typeof (T).Name + " is not a delegate type");
            }
            IntPtr pFunction = GetProcAddress(dll, functionName);
            return Marshal.GetDelegateForFunctionPointer(pFunction, typeof (T)) as T;
        }

        /// <summary>
        /// Unique SyncRoot that all Non-ThreadSafe calls against the DLL are wrapped by.
        /// </summary>
        private static readonly object _syncRoot = new object();
        /// <summary>
        /// Buffer length, in characters, used by GetConfigString. It is both the size of the
        /// space-filled string and the starting value of the in/out length argument.
        /// </summary>
        private static int MAX_CONFIG_STRING_LENGTH = 256;

        /// <summary>
        /// Gets the configuration String.
        /// </summary>
        /// <param name="infoType">Type of the info.</param>
        /// <param name="boardNum">The board num.</param>
        /// <param name="itemIndex">Index of the item.</param>
        /// <param name="configItem">The config item.</param>
        /// <returns>The configuration string</returns>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static string GetConfigString(InfoType infoType, int boardNum, int itemIndex, int configItem)
        {
            // configLength goes to the driver by reference, so it holds the buffer size going in
            // and may be changed by the driver. The managed string is always allocated with
            // MAX_CONFIG_STRING_LENGTH characters.
            int configLength = MAX_CONFIG_STRING_LENGTH;
            // create a buffer
            var configVal = new string(' ', configLength);
            int returnValue;
            // All driver calls go through this one lock, so only one thread is inside the native
            // library at a time. Init runs inside it for the same reason.
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbGetConfigString(
                    (int) infoType,
                    boardNum,
                    itemIndex,
                    configItem,
                    ref configVal,
                    ref configLength);
            }
            // A non-zero driver code becomes a ULException after the lock is released, so the
            // exception carries the board number without holding the lock.
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
            // The driver writes a NUL-terminated string into the space-filled buffer, so
            // everything from the first '\0' on is dropped. If no terminator is found, the whole
            // buffer, trailing spaces included, is returned as is.
            int termIndex = configVal.IndexOf('\0');
            if(termIndex >= 0)
            {
                configVal = configVal.Substring(0, termIndex);
            }
            return configVal;
        }

        /// <summary>
        ///  Allows the Advanced programmer to call DAQami functions without the need of InstaCal. 
        ///  Only for the advanced programmer; most programmers should run InstaCal to establish the configuration before they start coding.
        /// </summary>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static void IgnoreInstaCal ()
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbIgnoreInstaCal();
            }
            if (returnValue != 0)
            {
                // This call is not tied to a board, so -1, the same value as NOT_USED, is passed
                // as the board number in the exception.
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(-1, returnValue);
            }
        }


        /// <summary>
        /// Connects with a DAQami Network device and creates a device descriptor.
        /// </summary>
        /// <param name="host">The IP Address of the device to inventory.</param>
        /// <param name="port">The port of the device to inventory.</param>
        /// <param name="timeout">The time-out value, in milliseconds.</param>
        /// <returns>
        /// A descriptor for a network device.
        /// </returns>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static DaqDeviceDescriptor GetNetDeviceDescriptor(string host, int port, int timeout)
        {
            // Filled only when the driver call returns, through the out parameter. The managed
            // copy is made after the error check, so a failed lookup never reaches
            // ToManagedDescriptor.
            DaqDeviceDescriptor_Struct descriptor;
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbGetNetDeviceDescriptor(host, port, out descriptor, timeout);
            }
            if (returnValue != 0)
            {
                // Network lookup is not tied to a board number yet, so -1 is reported.
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(-1, returnValue);
            }
            return descriptor.ToManagedDescriptor();
        }

        /// <summary>
        /// Flashes the LED.
        /// </summary>
        /// <param name="boardNum">The board num.</param>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static void FlashLED(int boardNum)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbFlashLED(boardNum);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Gets the board number from the DaqDeviceDescriptor.
        /// </summary>
        /// <param name="descriptor">The device descriptor</param>
        /// <returns>The board number; greater than or equal to 0</returns>
        public static int GetBoardNum(DaqDeviceDescriptor descriptor)
        {
            // The driver's return value is handed back unchanged, with no error-code check as in
            // the other wrappers.
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbGetBoardNumber(new DaqDeviceDescriptor_Struct(descriptor));
            }
            return returnValue;
        }

        /// <summary>
        /// Assigns the descriptor to the Board Number
        /// </summary>
        /// <param name="boardNum">The board num.</param>
        /// <param name="descriptor">The device descriptor</param>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static void CreateDaqDevice(int boardNum, DaqDeviceDescriptor descriptor)
        {
            int returnValue;
            // The managed descriptor is converted to the native layout before taking the lock,
            // which keeps the locked section to just the driver call.
            DaqDeviceDescriptor_Struct nativeDescriptor = new DaqDeviceDescriptor_Struct(descriptor);
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbCreateDaqDevice(boardNum, nativeDescriptor);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// De-assigns the descriptor from the Board Number
        /// </summary>
        /// <param name="boardNum">The board num.</param>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static void ReleaseDaqDevice(int boardNum)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbReleaseDaqDevice(boardNum);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Gets the DaqDeviceInventory
        /// </summary>
        /// <param name="interfaceType">The interfaceType, ALL if NOT_USED</param>
        /// <returns>An IList of DaqDeviceDescriptors</returns>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static IList<DaqDeviceDescriptor> GetDaqDeviceInventory(DaqDeviceInterface interfaceType)
        {
            List<DaqDeviceDescriptor> inventoryItemList = new List<DaqDeviceDescriptor>();
            // Capacity of the inventory buffer, in descriptors. The driver overwrites it with the
            // number actually found, and the loop below reads only that many entries.
            int count = 100;

            // Allocate space in the unmanaged world for the requested device count
            IntPtr devInvInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DaqDeviceDescriptor_Struct)) * count);
            int returnValue;

            lock (_syncRoot)
            {
                Init();
                // Do the dll call
                returnValue = _cbGetDaqDeviceInventory(interfaceType, devInvInfo, ref count);
            }

            // Check if the call was successful,  if not just fall through and free the memory we allocated in the unmanaged world
            if (returnValue == 0)
            {
                // Marshal all of the devices into managed code
                DaqDeviceDescriptor_Struct[] invInfoItems = new DaqDeviceDescriptor_Struct[count];

                // count now holds the driver's reported number of devices. A result of zero yields
                // an empty list and no exception.
                for (int i = 0; i < count; ++i)
                {
                    // Offset the mem location by the size of a DaqDeviceDescriptor_Struct as we are 
                    // scoring an array of that type
                    IntPtr location = new IntPtr(devInvInfo.ToInt64() + (i * Marshal.SizeOf(typeof(DaqDeviceDescriptor_Struct))));

                    // Marshall from unmanaged to managed code
                    // i.e. a C# type (the inventoryItemList)  
                    invInfoItems[i] = (DaqDeviceDescriptor_Struct) Marshal.PtrToStructure(location, typeof(DaqDeviceDescriptor_Struct));
                    // Each entry is copied into a managed object, so the returned list stays valid
                    // after the unmanaged buffer is freed below.
                    inventoryItemList.Add(invInfoItems[i].ToManagedDescriptor());
                }
            }

            // Free allocated memory in the unmanaged world
            Marshal.FreeHGlobal(devInvInfo);

            if (returnValue != 0)
            {
                // Inventory is not tied to a board, so -1 is reported as the board number.
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(-1, returnValue);
            }
    
            return inventoryItemList;
        }

        #region config getters/setters

        /// <summary>
        /// Gets the configuration options
        /// </summary>
        /// <typeparam name="T">The type of the config option</typeparam>
        /// <param name="infoType">The config method type</param>
        /// <param name="boardNum">The board number</param>
        /// <param name="devNum">The device number</param>
        /// <param name="configItem">The configuration item</param>
        /// <returns>T</returns>
        public static T[] GetConfigFlags<T>(InfoType infoType, int boardNum, int devNum, int configItem) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }
            List<T> results = new List<T>();

            // Casting to uint lets bit 31 be tested with an unsigned shift, without sign trouble.
            uint configVal = (uint)UlApi.GetConfigInt(infoType, boardNum, devNum, configItem);
            
            // Example: a value of 5 has bits 0x1 and 0x4 set. With AiChanType this yields {
            // Voltage, RTD }, and an undefined bit such as 0x8 adds nothing.
            for (int i = 0; i < 32; i++)
            {
                uint bit = 1u << i;
                // TryConvertEnum checks each single bit against the enum's defined values.
                // Combined members such as ANY_IFC are therefore never returned, only their
                // single-bit parts.
                if ((configVal & bit) != 0 && TryConvertEnum(bit, out T result))
                {
                    results.Add(result);
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Gets the configuration options
        /// </summary>
        /// <typeparam name="T">The type of the config option</typeparam>
        /// <param name="infoType">The config method type</param>
        /// <param name="boardNum">The board number</param>
        /// <param name="devNum">The device number</param>
        /// <param name="configItem">The configuration item</param>
        /// <param name="flag">The flag to check for in the configuration item</param>
        /// <returns>bool</returns>
        public static bool GetConfigFlag<T>(InfoType infoType, int boardNum, int devNum, int configItem, T flag) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            int configVal = UlApi.GetConfigInt(infoType, boardNum, devNum, configItem);
            // The test is true if any bit of flag is set. For a multi-bit flag such as ANY_IFC
            // (0x7), a value of 0x1 already returns true.
            return (configVal & Convert.ToInt32(flag)) != 0 ? true : false;
        }

        /// <summary>
        /// Sets aspecific flag of a configuration item
        /// </summary>
        /// <typeparam name="T">The type of the config option</typeparam>
        /// <param name="infoType">The config method type</param>
        /// <param name="boardNum">The board number</param>
        /// <param name="devNum">The device number</param>
        /// <param name="configItem">The configuration item</param>
        /// <param name="flag">The flag to check for in the configuration item</param>
        /// <param name="value">The new value to set the configuration item flag</param>
        public static void SetConfigFlag<T>(InfoType infoType, int boardNum, int devNum, int configItem, T flag, bool value) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            // Read and write are two separately locked driver calls, so another thread can change
            // the item between them, and that change would be overwritten by this write.
            int configVal = UlApi.GetConfigInt(infoType, boardNum, devNum, configItem);

            if (value == true)
                UlApi.SetConfigInt(infoType, boardNum, devNum, configItem, configVal | Convert.ToInt32(flag));
            else
                UlApi.SetConfigInt(infoType, boardNum, devNum, configItem, configVal & ~Convert.ToInt32(flag));
        }

        /// <summary>
        /// Gets an integer config option
        /// </summary>
        /// <param name="infoType">The info type.</param>
        /// <param name="boardNum">The board num.</param>
        /// <param name="devNum">The dev num.</param>
        /// <param name="configItem">The config item.</param>
        /// <returns>Int</returns>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static int GetConfigInt(InfoType infoType, int boardNum, int devNum, int configItem)
        {
            // The driver writes the value through the ref argument. The zero start value is
            // returned only if the call succeeds without writing it.
            int configValue = default(int);
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbGetConfig((int)infoType, boardNum, devNum, configItem, ref configValue);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
            return configValue;
        }

        /// <summary>
        /// Sets an integer config option
        /// </summary>
        /// <param name="infoType">The info type.</param>
        /// <param name="boardNum">The board num.</param>
        /// <param name="devNum">The dev num.</param>
        /// <param name="configItem">The config item.</param>
        /// <param name="configValue">The config value.</param>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static void SetConfigInt(InfoType infoType, int boardNum, int devNum, int configItem, int configValue)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbSetConfig((int)infoType, boardNum, devNum, configItem, configValue);
            }

            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Reads a list whose length is stored in countConfigItem. Each element is read from
        /// valueConfigItem, with the element index passed in the devNum position.
        /// </summary>
        public static T[] GetConfigEnumArray<T>(InfoType infoType, int boardNum, int countConfigItem, int valueConfigItem) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            // The count item is read with devNum 0. A count of zero gives an empty array, and a
            // negative count makes the array allocation throw.
            var arraySize = UlApi.GetConfigInt(infoType, boardNum, 0, countConfigItem);
            var result = new T[arraySize];

            for (var configIndex = 0; configIndex < arraySize; configIndex++)
            {
                // Elements that do not map to a defined enum value come back as default(T) instead
                // of failing the whole array.
                result[configIndex] = UlApi.GetConfigEnum<T>(infoType, boardNum, configIndex, valueConfigItem);
            }
            return result;
        }

        public static T GetConfigEnum<T>(InfoType infoType, int boardNum, int devNum, int configItem) where T : struct, IConvertible
        {
            return GetConfigEnum<T>(infoType, boardNum, devNum, configItem, 0);
        }

        /// <summary>
        /// offset is added to the raw driver value before mapping it to T. For example, a raw value
        /// of 2 with offset 1 maps to the enum member with value 3. SetConfigEnum subtracts the
        /// same offset, so matching pairs round-trip.
        /// </summary>
        public static T GetConfigEnum<T>(InfoType infoType, int boardNum, int devNum, int configItem, int offset) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            int configVal = UlApi.GetConfigInt(infoType, boardNum, devNum, configItem) + offset;

            if (TryConvertEnum(configVal, out T result))
            {
                return result;
            }
            else
            {
                // Undefined values fall back to default(T), which is the zero value and may not be
                // a named member of T.
                return default(T);
            }
        }

        public static void SetConfigEnum<T>(InfoType infoType, int boardNum, int devNum, int configItem, T configValue) where T : struct, IConvertible
        {
            SetConfigEnum(infoType, boardNum, devNum, configItem, configValue, 0);
        }

        /// <summary>
        /// Writes the enum's integer value minus offset. Convert.ToInt32 throws OverflowException
        /// for enums whose values fall outside the int range.
        /// </summary>
        public static void SetConfigEnum<T>(InfoType infoType, int boardNum, int devNum, int configItem, T configValue, int offset) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbSetConfig((int)infoType, boardNum, devNum, configItem, Convert.ToInt32(configValue) - offset);
                // Unlike the other setters, this one throws inside the lock. The lock statement
                // still releases the lock as the exception leaves it.
                if (returnValue != 0)
                {
                    throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
                }
            }
        }

        /// <summary>
        /// Maps a raw value to a defined member of T and reports whether that worked. result is
        /// default(T) whenever it returns false.
        /// </summary>
        public static bool TryConvertEnum<T>(object value, out T result) where T : struct, IConvertible
        {
            if (!typeof(T).IsEnum) { throw new ArgumentException("T must be an enumerated type"); }

            result = default(T);
            var underlyingType = Enum.GetUnderlyingType(typeof(T));
            // Enum.IsDefined requires the value's type to match the enum's underlying type
            // exactly. Without this conversion an int could not be tested against a short-based
            // enum such as EnumBackgroundStatus. A value out of the underlying range makes
            // ChangeType throw OverflowException instead of returning false.
            var underlyingValue = Convert.ChangeType(value, underlyingType);

            // Combined flag values are defined only if the enum names them, so 3 is not defined
            // for AiChanType while 7 is defined for DaqDeviceInterface.
            bool hasResult = Enum.IsDefined(typeof(T), underlyingValue);
            if (hasResult)
            {
                result = (T)Enum.ToObject(typeof(T), underlyingValue);
            }

            return hasResult;
        }

        public static bool GetConfigBoolean(InfoType infoType, int boardNum, int devNum, int configItem)
        {

            // Any non-zero driver value counts as true, not just 1.
            if (GetConfigInt(infoType, boardNum, devNum, configItem) == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static void SetConfigBoolean(InfoType infoType, int boardNum, int devNum, int configItem, bool configValue)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                // Convert.ToInt32 sends true as 1 and false as 0.
                returnValue = _cbSetConfig((int)infoType, boardNum, devNum, configItem, Convert.ToInt32(configValue));
                if (returnValue != 0)
                {
                    throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
                }
            }
        }



        public static void AChanInputMode(int boardNum, int chNum, ChannelMode inputMode)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                // ChannelMode values pass straight through as the driver's mode number, for
                // example Grounded as 16.
                returnValue = _cbAChanInputMode(boardNum, chNum, (int)inputMode);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Starts a continuous pulse train on a timer output. The driver writes back the frequency
        /// (Hz) and duty cycle (fraction 0 to 1) it actually uses. Calling it again on a running
        /// timer changes the pulse train.
        /// </summary>
        public static void PulseOutStart(int boardNum, int timerNum, ref double frequency, ref double dutyCycle)
        {
            int returnValue;
            double initialDelay = 0;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbPulseOutStart(boardNum, timerNum, ref frequency, ref dutyCycle, 0, ref initialDelay, 0, 0);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Stops the pulse train of a timer output.
        /// </summary>
        public static void PulseOutStop(int boardNum, int timerNum)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbPulseOutStop(boardNum, timerNum);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        #endregion

        #region get/set status

        /// <summary>
        /// Gets the IOStatus using currentCount = 0 and currentIndex = 0.
        /// </summary>
        /// <param name="boardNum">The board num.</param>
        /// <param name="functionType">Type of the function.</param>
        /// <returns>An Enum with the background task status</returns>
        /// <exception cref="ULException">If the API returns an error code not equal to 0, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static EnumBackgroundStatus GetIOStatus(int boardNum, EnumIOStatusFunctions functionType)
        {
            // Only the background status is of interest here. The count and index written by the
            // driver are discarded when this method returns.
            int status = 0;
            int currentCount = 0;

            return GetIOStatus(boardNum, ref status, ref currentCount, functionType);
        }

        public static void DConfigBit (int boardNum, DigitalPortType portType, int bitNum, DigitalPortDirection direction)
        {
            DConfigBit(boardNum, (int)portType, bitNum, direction);
        }

        /// <summary>
        /// This overload takes a raw port number, so values with no DigitalPortType member can
        /// still be passed. The enum overload above forwards to it.
        /// </summary>
        public static void DConfigBit(int boardNum, int portType, int bitNum, DigitalPortDirection direction)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbDConfigBit(boardNum, portType, bitNum, (int)direction);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        public static void DConfigPort(int boardNum, DigitalPortType portType, DigitalPortDirection direction)
        {
            DConfigPort(boardNum, (int)portType, direction);
        }

        public static void DConfigPort(int boardNum, int portType, DigitalPortDirection direction)
        {
            int returnValue;
            lock (_syncRoot)
            {
                Init();
                returnValue = _cbDConfigPort(boardNum, portType, (int)direction);
            }
            if (returnValue != 0)
            {
                throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        /// <summary>
        /// Gets the IOStatus
        /// </summary>
        /// <param name="boardNum">The board num.</param>
        /// <param name="currentCount">The current count.</param>
        /// <param name="currentIndex">Index of the current.</param>
        /// <param name="functionType">Type of the function.</param>
        /// <returns>An Enum with the background task status</returns>
        /// <exception cref="ULException">If the API returns an error code other than 0 or 52, a ULException exception is thrown corresponding to the error code returned.</exception>
        public static EnumBackgroundStatus GetIOStatus(int boardNum, ref int currentCount, ref int currentIndex, EnumIOStatusFunctions functionType)
        {
            // status is written by the driver and then mapped to EnumBackgroundStatus.
            // currentCount and currentIndex are passed through to the caller by reference.
            int status = 0;
            int returnValue;

            lock (_syncRoot)
            {
                Init();
                returnValue = _cbGetIOStatus(boardNum, ref status, ref currentCount, ref currentIndex, Convert.ToInt32(functionType));
            }

            switch (returnValue)
            {
                case 0:
                // Driver code 52 is handled like success here. The status is still decoded and
                // returned, and no exception is thrown.
                case 52:
                    // The int status is converted to the enum's short type first. A value outside
                    // the short range makes the conversion throw OverflowException instead of
                    // falling through to Idle.
                    if (TryConvertEnum(status, out EnumBackgroundStatus result))
                    {
                        return result;
                    }
                    else
                    {
                        // A status the enum does not define is reported as Idle, not as Error.
                        return EnumBackgroundStatus.Idle;
                    }
                default:
                    throw new RentaZa.DAQami.Hal.UL.Exceptions.ULException(boardNum, returnValue);
            }
        }

        #endregion

        #region misc
        /// <summary>
        /// Gets the error MSG.
        /// </summary>
        /// <param name="errCode">The error code.</param>
        /// <returns></returns>
        public static string GetErrMsg(int errCode)
        {
            // build a reasonably sized buffer
            var errMsg = new string(' ', 256);

            lock (_syncRoot)
            {
                Init();
                // The driver's return code is not checked, so an unknown errCode still yields
                // whatever text was left in the buffer after trimming.
                _cbGetErrMsg(errCode, ref errMsg);
            }

            // Text is cut at the first NUL. Without a terminator, the trailing spaces of the
            // buffer stay in the result.
            int termIndex = errMsg.IndexOf('\0');
            if(termIndex >= 0)
            {
                errMsg = errMsg.Substring(0, termIndex);
            }
            return errMsg;
        }
        #endregion

        #region public enums

        /// <summary>
        /// Single-bit values so interfaces can be combined. ANY_IFC is 0x7, all three bits.
        /// </summary>
        [Flags]
        public enum DaqDeviceInterface
        {
            USB_IFC          = 0x0001,   // USB bus devices
            BLUETOOTH_IFC    = 0x0002,   // Bluetooth devices
            ETHERNET_IFC     = 0x0004,   // Ethernet
            ANY_IFC          = USB_IFC | BLUETOOTH_IFC | ETHERNET_IFC   // Any supported device Interface
        }

        public enum ChannelMode
        {
            Differential = 0,
            SingleEnded = 1,
            Grounded = 16,
        }

        public enum TriggerTypes
        {
            TRIGABOVE = 0,
            TRIGBELOW = 1,
            GATE_NEG_HYS = 2,
            GATE_POS_HYS = 3,
            GATE_ABOVE = 4,
            GATE_BELOW = 5,
            GATE_IN_WINDOW = 6,
            GATE_OUT_WINDOW = 7,
            GATE_HIGH = 8,
            GATE_LOW = 9,
            TRIG_HIGH = 10,
            TRIG_LOW = 11,
            TRIG_POS_EDGE = 12,
            TRIG_NEG_EDGE = 13,
            TRIG_RISING = 14,
            TRIG_FALLING = 15,
            TRIG_PATTERN_EQ = 16,
            TRIG_PATTERN_NE = 17,
            TRIG_PATTERN_ABOVE = 18,
            TRIG_PATTERN_BELOW = 19
        }

        /// <summary>
        /// Backed by short, which is why TryConvertEnum converts the int status first. Error is -1,
        /// so the type must stay signed.
        /// </summary>
        public enum EnumBackgroundStatus : short
        {
            Error = -1,
            Idle = 0,
            Running = 1
        }

        public enum TriggerSources
        {
            Analog = 0,
            Digital = 1
        }


        public enum DemoSourceType
        {
            None = 0,
            Sine = 1,
            Square = 2,
            Sawtooth = 3,
            Ramp = 4,
            DampedSine = 5,
            SrcFile = 1000,
        }

        public enum EnumThermocoupleTypes
        {
            /// <summary>
            /// Values run in order from J = 1: K = 2, T = 3 and so on up to N28 = 10. Reordering
            /// the names changes the numbers sent to and read from the driver.
            /// </summary>
            J = 1, K, T, E, R, S, B, N, N14, N28
        }

        public enum EnumChannelMode
        {
            differential = 0,
            singleEnded = 1
        }


        #endregion


        #region customEnums
        [Flags]
        public enum AiChanType
        {
            /// <summary>
            /// Bit values so GetConfigFlags can split a combined config value into its members.
            /// </summary>
            Voltage = 1,
            TC = 2,
            RTD = 4,
        }

        [Flags]
        public enum AiQueueLimitation
        {
            Unique = 1,
            Ascending = 2,
        }

        [Flags]
        public enum AiQueueType
        {
            Channel = 1,
            Gain = 2,
        }

        #endregion

        public enum DeviceType
        {
            AIDEVICE = 1,   // analog input subsystem type
            AODEVICE = 2,   // analog output subsystem type
            DIODEVICE = 3,   // digital subsystem type
            CTRDEVICE = 4,   // counter subsystem type
            DAQIDEVICE = 5,   // DAQ input event type
            DAQODEVICE = 6    // DAQ output event type
        }

        public enum InfoType
        {
            GLOBALINFO = 1,
            BOARDINFO = 2,
            DIGITALINFO = 3,
            COUNTERINFO = 4,
            EXPANSIONINFO = 5,
            MISCINFO = 6,
            EXPINFOARRAY = 7,
            MEMINFO = 8
        }


        public enum EnumIODeviceType
        {
            noneDeviceType = 0,

            aiDeviceType = 1,
            aoDeviceType = 2,
            dioDeviceType = 3,
            ctrDeviceType = 4,
            daqiDeviceType = 5,
            daqoDeviceType = 6,
        }

        public enum EnumADRanges
        {
            BIP60V = 20,
            BIP30V = 23,
            BIP20V = 15,
            BIP10V = 1,
            BIP5V = 0,
            BIP4V = 16,
            BIP2PT5V = 2,
            BIP2V = 14,
            BIP1PT25V = 3,
            BIP1V = 4,
            BIP625PT0E_3V = 5,
            BIP500PT0E_3V = 6,
            BIPPT25V = 12,
            BIP200PT0E_3V = 13,
            BIP100PT0E_3V = 7,
            BIP50PT0E_3V = 8,
            BIP10PT0E_3V = 9,
            BIP5PT0E_3V = 10,
            BIP1PT67V = 11,
            BIP312PT5E_3V = 17,
            BIP156PT25E_3V = 18,
            BIP78PT125E_3V = 19,
            BIP15V = 21,
            BIP125PT0E_3V = 22,

            UNI10V = 100,
            UNI5V = 101,
            UNI4V = 114,
            UNI2PT5V = 102,
            UNI2V = 103,
            UNI1PT25V = 104,
            UNI1V = 105,
            UNIPT5V = 110,
            UNIPT25V = 111,
            UNIPT2V = 112,
            UNIPT1V = 106,
            UNIPT05V = 113,
            UNIPT01V = 107,
            UNIPT02V = 108,
            UNI1PT67V = 109,

            MA4TO20 = 200,
            MA2TO10 = 201,
            MA1TO5 = 202,
            MAPT5TO2PT5 = 203,
            MA0TO20 = 204,
            BIPPT025AMPS = 205
        }

        public enum EnumDigitalPorts
        {
            AuxPort = 0x01,    // auxiliary port
            FirstPortA = 10,
            FirstPortB = 11,
            FirstPortC = 12,
            /// <summary>
            /// Same value as FirstPortC. Enum.ToString and parsing cannot tell the two names apart.
            /// </summary>
            FirstPortCL = 12,
            FirstPortCH = 13,
            SecondPortA = 14,
            SecondPortB = 15,
            SecondPortCL = 16,
            SecondPortCH = 17,
            ThirdPortA = 18,
            ThirdPortB = 19,
            ThirdPortCL = 20,
            ThirdPortCH = 21,
            FourthPortA = 22,
            FourthPortB = 23,
            FourthPortCL = 24,
            FourthPortCH = 25,
            FifthPortA = 26,
            FifthPortB = 27,
            FifthPortCL = 28,
            FifthPortCH = 29,
            SixthPortA = 30,
            SixthPortB = 31,
            SixthPortCL = 32,
            SixthPortCH = 33,
            SeventhPortA = 34,
            SeventhPortB = 35,
            SeventhPortCL = 36,
            SeventhPortCH = 37,
            EighthPortA = 38,
            EighthPortB = 39,
            EighthPortCL = 40,
            EighthPortCH = 41,
        }

        public enum DigitalPortType
        {
            AuxPort = 0x01,    // auxiliary port
            /// <summary>
            /// AuxPort0 shares value 1 with AuxPort, so the two are interchangeable when passed to
            /// the driver.
            /// </summary>
            AuxPort0 = 0x01,    // auxiliary port 0 bd doesn't care about microcontroller
            AuxPort1 = 0x02,    // auxiliary port 1 FirstPack board DIO bits controlled by microcontroller
            AuxPort2 = 0x03,    // auxiliary port 2 DIO bits controlled by counter chip

            FirstPortA = 10,
            FirstPortB = 11,
            FirstPortC = 12,
            FirstPortCL = 12,
            FirstPortCH = 13,
            SecondPortA = 14,
            SecondPortB = 15,
            SecondPortCL = 16,
            SecondPortCH = 17,
            ThirdPortA = 18,
            ThirdPortB = 19,
            ThirdPortCL = 20,
            ThirdPortCH = 21,
            FourthPortA = 22,
            FourthPortB = 23,
            FourthPortCL = 24,
            FourthPortCH = 25,
            FifthPortA = 26,
            FifthPortB = 27,
            FifthPortCL = 28,
            FifthPortCH = 29,
            SixthPortA = 30,
            SixthPortB = 31,
            SixthPortCL = 32,
            SixthPortCH = 33,
            SeventhPortA = 34,
            SeventhPortB = 35,
            SeventhPortCL = 36,
            SeventhPortCH = 37,
            EighthPortA = 38,
            EighthPortB = 39,
            EighthPortCL = 40,
            EighthPortCH = 41,
        }

        public enum DigitalPortDirection
        {
            /// <summary>
            /// Numeric values are passed to the driver unchanged by DConfigBit and DConfigPort.
            /// </summary>
            Out = 0x1,
            In = 0x2
        }
        

        public enum EnumIOStatusFunctions
        {
            AIFUNCTION = 1,   // analog input subsystem function
            AOFUNCTION = 2,   // analog output subsystem function
            DIFUNCTION = 3,   // digital input subsystem function
            DOFUNCTION = 4,   // digital output subsystem function
            CTRFUNCTION = 5,   // counter/timer subsystem type
            DAQIFUNCTION = 6,   // DAQ input event function
            DAQOFUNCTION = 7    // DAQ outpu event function
        }
    


        /*---------------------------------------
         * Thermocouple Temperature sensor types.
         */

        public enum TCType
        {        // Thermocouple Type either Omega or Keithley Defined
            J = 0x1,
            K = 0x2,
            T = 0x3,
            E = 0x4,
            R = 0x5,
            S = 0x6,
            B = 0x7,
            N = 0x8
        }

        public enum ExcitationCurrentLevel
        {
            None = 0x0,
            Thermistor = 0x1,
            RTD = 0x2,
            Plus = 0x3       // all channels active
        }

        public enum PlatinumRTDType
        {
            Custom = 0x0,
            PT_3750 = 0x1,
            PT_3851 = 0x2,
            PT_3911 = 0x3,
            PT_3916 = 0x4,
            PT_3920 = 0x5,
            PT_3928 = 0x6,
            PT_3850 = 0x7
        }

        public enum SemiconductorSensorType
        {
            Custom = 0x0,
            TMP35 = 0x1,
            TMP36 = 0x2,
            TMP37 = 0x3
        }

        public enum TempSensorConnectionType
        {
            TwoWire = 0x0,
            TwoWire2 = 0x1,
            ThreeWire = 0x2,
            FourWire = 0x3,
        }

        public enum TempSensorType
        {
            RTD = 0x0,
            THERMISTOR = 0x1,
            THERMOCOUPLE = 0x2,
            SEMICONDUCTOR = 0x3,
            DISABLED = 0x4,
            VOLTAGE = 0x5,
        }

        #region VB settings classes

        public static class ConfigItem
        {
            /// <summary>
            /// Item numbers are only meaningful together with the InfoType they are used with. The
            /// same number appears in several groups, for example BIBASEADR, DIBASEADR and
            /// CIBASEADR are all 0.
            /// </summary>
            public const Int32 GIVERSION = 0x24;
            public const Int32 GINUMBOARDS = 0x26;
            public const Int32 GINUMEXPBOARDS = 0x28;
            public const Int32 GITRACEFLAGS = 0x2A;

            public const Int32 BIBASEADR = 0x0;
            public const Int32 BIBOARDTYPE = 0x1;
            public const Int32 BIINTLEVEL = 0x2;
            public const Int32 BIDMACHAN = 0x3;
            public const Int32 BIINITIALIZED = 0x4;
            public const Int32 BICLOCK = 0x5;
            public const Int32 BIRANGE = 0x6;
            public const Int32 BINUMADCHANS = 0x7;
            public const Int32 BIUSESEXPS = 0x8;
            public const Int32 BIDINUMDEVS = 0x9;
            public const Int32 BIDIDEVNUM = 0xA;
            public const Int32 BICINUMDEVS = 0xB;
            public const Int32 BICIDEVNUM = 0xC;
            public const Int32 BINUMDACHANS = 0xD;
            public const Int32 BIWAITSTATE = 0xE;
            public const Int32 BINUMIOPORTS = 0xF;
            public const Int32 BIPARENTBOARD = 0x10;
            public const Int32 BIDTBOARD = 0x11;
            public const Int32 BINUMEXPS = 0x12;
            public const Int32 BINOITEM = 0x63;
            public const Int32 BIDACSAMPLEHOLD = 0x64;
            public const Int32 BIDIOENABLE = 0x65;
            public const Int32 BI330OPMODE = 0x66;
            public const Int32 BI9513CHIPNSRC = 0x67;
            public const Int32 BICTR0SRC = 0x68;
            public const Int32 BICTR1SRC = 0x69;
            public const Int32 BICTR2SRC = 0x6A;
            public const Int32 BIPACERCTR0SRC = 0x6B;
            public const Int32 BIDAC0VREF = 0x6C;
            public const Int32 BIDAC1VREF = 0x6D;
            public const Int32 BIINTP2LEVEL = 0x6E;
            public const Int32 BIWAITSTATEP2 = 0x6F;
            public const Int32 BIADPOLARITY = 0x70;
            public const Int32 BITRIGEDGE = 0x71;
            public const Int32 BIDACRANGE = 0x72;
            public const Int32 BIDACUPDATE = 0x73;
            public const Int32 BIDACINSTALLED = 0x74;
            public const Int32 BIADCFG = 0x75;
            public const Int32 BIADINPUTMODE = 0x76;
            public const Int32 BIDACPOLARITY = 0x77;
            public const Int32 BITEMPMODE = 0x78;
            public const Int32 BITEMPREJFREQ = 0x79;
            public const Int32 BIDISOFILTER = 0x7A;
            public const Int32 BIINT32SRC = 0x7B;
            public const Int32 BIINT32PRIORITY = 0x7C;
            public const Int32 BIMEMSIZE = 0x7D;
            public const Int32 BIMEMCOUNT = 0x7E;
            public const Int32 BIPRNPORT = 0x7F;
            public const Int32 BIPRNDELAY = 0x80;
            public const Int32 BIPPIODIO = 0x81;
            public const Int32 BICTR3SRC = 0x82;
            public const Int32 BICTR4SRC = 0x83;
            public const Int32 BICTR5SRC = 0x84;
            public const Int32 BICTRINTSRC = 0x85;
            public const Int32 BICTRLINKING = 0x86;
            public const Int32 BISBX0BOARDNUM = 0x87;
            public const Int32 BISBX0ADDRESS = 0x88;
            public const Int32 BISBX0DMACHAN = 0x89;
            public const Int32 BISBX0INTLEVEL0 = 0x8A;
            public const Int32 BISBX0INTLEVEL1 = 0x8B;
            public const Int32 BISBX1BOARDNUM = 0x8C;
            public const Int32 BISBX1ADDRESS = 0x8D;
            public const Int32 BISBX1DMACHAN = 0x8E;
            public const Int32 BISBX1INTLEVEL0 = 0x8F;
            public const Int32 BISBX1INTLEVEL1 = 0x90;
            public const Int32 BISBXBUSWIDTH = 0x91;
            public const Int32 BICALFACTOR1 = 0x92;
            public const Int32 BICALFACTOR2 = 0x93;
            public const Int32 BIDACTRIG = 0x94;
            public const Int32 BICHANCFG = 0x95;
            public const Int32 BIPROTOCOL = 0x96;
            public const Int32 BICOMADDR2 = 0x97;
            public const Int32 BICTSRTS1 = 0x98;
            public const Int32 BICTSRTS2 = 0x99;
            public const Int32 BICTRLLINES = 0x9A;
            public const Int32 BIWAITSTATEP1 = 0x9B;
            public const Int32 BIINTP1LEVEL = 0x9C;
            public const Int32 BICTR6SRC = 0x9D;
            public const Int32 BICTR7SRC = 0x9E;
            public const Int32 BICTR8SRC = 0x9F;
            public const Int32 BICTR9SRC = 0xA0;
            public const Int32 BICTR10SRC = 0xA1;
            public const Int32 BICTR11SRC = 0xA2;
            public const Int32 BICTR12SRC = 0xA3;
            public const Int32 BICTR13SRC = 0xA4;
            public const Int32 BICTR14SRC = 0xA5;
            public const Int32 BITCGLOBALAVG = 0xA6;
            public const Int32 BITCCJCSTATE = 0xA7;
            public const Int32 BITCCHANRANGE = 0xA8;
            public const Int32 BITCCHANTYPE = 0xA9;
            public const Int32 BITCFWVERSION = 0xAA;
            /// <summary>
            /// Same item number as BITCFWVERSION, so both names read the same setting.
            /// </summary>
            public const Int32 BIFWVERSION = 0xAA;
            public const Int32 BIPHACFG = 0xB4;
            public const Int32 BIPHBCFG = 0xBE;
            public const Int32 BIINDEXCFG = 0xC8;
            public const Int32 BISLOTNUM = 0xC9;
            public const Int32 BIAIWAVETYPE = 0xCA;
            public const Int32 BIPWRUPSTATE = 0xCB;
            public const Int32 BIIRQCONNECT = 0xCC;
            public const Int32 BITRIGPOLARITY = 0xCD;
            public const Int32 BICTLRNUM = 0xCE;
            public const Int32 BIPWRJMPR = 0xCF;
            public const Int32 BINUMTEMPCHANS = 0xD0;
            public const Int32 BIADTRIGSRC = 0xD1;
            public const Int32 BIBNCSRC = 0xD2;
            public const Int32 BIBNCTHRESHOLD = 0xD3;
            public const Int32 BIBURSTMODE = 0xD4;
            public const Int32 BIDITHERON = 0xD5;
            public const Int32 BISERIALNUM = 0xD6;
            public const Int32 BIDACUPDATEMODE = 0xD7;
            public const Int32 BIDACUPDATECMD = 0xD8;
            public const Int32 BIDACRESTORE = 0xD9;
            /// <summary>
            /// Same item number as BIDACRESTORE.
            /// </summary>
            public const Int32 BIDACSTARTUP = 0xD9;
            public const Int32 BIACCOUPLED = 0xDA;
            public const Int32 BIADTRIGCOUNT = 0xDB;
            public const Int32 BIADFIFOSIZE = 0xDC;
            public const Int32 BIADSOURCE = 0xDD;
            public const Int32 BICALOUTPUT = 0xDE;
            public const Int32 BISRCADPACER = 0xDF;
            public const Int32 BIMFGSERIALNUM = 0xE0;
            public const Int32 BIPCIREVID = 0xE1;
            public const Int32 BIBOARDTEMP = 0xE2;
            public const Int32 BIEXTCLKTYPE = 0xE3;
            public const Int32 BIRELAYLOGIC = 0xE4;
            public const Int32 BIOPENRELAYLEVEL = 0xE5;
            public const Int32 BIDIALARMMASK = 0xE6;
            public const Int32 BIDEFAULTIP = 0xE7;
            public const Int32 BICURRENTIP = 0xE8;
            public const Int32 BIDHCPENABLED = 0xE9;
            public const Int32 BICURRENTPORT = 0xEA;
            public const Int32 BITEMPSENSORTYPE = 0xEB;
            public const Int32 BITEMPCONNECTIONTYPE = 0xEC;
            public const Int32 BITEMPEXCITATION = 0xED;
            public const Int32 BITEMPCHANGAIN = 0xEE;
            public const Int32 BIOWNERNAME = 0xEF;
            public const Int32 BIOWNERIP = 0xF0;
            public const Int32 BITBASERES = 0xF1;
            public const Int32 BITEMPCALIBRATE = 0xF2;
            public const Int32 BICURRENTGATEWAYIP = 0xF3;
            public const Int32 BIDEFAULTGATEWAYIP = 0xF4;
            public const Int32 BICURRENTSUBNET = 0xF5;
            public const Int32 BIDEFAULTSUBNET = 0xF6;
            public const Int32 BINETIOTIMEOUT = 0xF7;
            public const Int32 BINETMINPORT = 0xF8;
            public const Int32 BIADCHANAIMODE = 0xF9;
            public const Int32 BIDACFORCESENSE = 0xFA;
            public const Int32 BISYNCMODE = 0xFB;
            public const Int32 BIADCPACEROUT = 0xFC;
            public const Int32 BIDACPACEROUT = 0xFD;
            public const Int32 BICALTABLETYPE = 0xFE;
            public const Int32 BIDIDEBOUNCESTATE = 0xFF;
            public const Int32 BIDIDEBOUNCETIME = 0x100;
            public const Int32 BIBUSNUM = 0x101;
            public const Int32 BIPANID = 0x102;
            public const Int32 BIRFCHANNEL = 0x103;
            public const Int32 BIPOWERLEVEL = 0x104;
            public const Int32 BIRSS = 0x105;
            public const Int32 BINODEID = 0x106;
            public const Int32 BIDEVNOTES = 0x107;
            public const Int32 BIPROGRAMDEV = 0x108;
            public const Int32 BIINTEDGE = 0x109;
            public const Int32 BIRFCHANENERGY = 0x10A;
            public const Int32 BIADCCALIBRATE = 0x10B;
            public const Int32 BIADCCALSTEPS = 0x10C;
            public const Int32 BITEMPCALSTEPS = 0x10D;
            public const Int32 BIADCSETTLETIME = 0x10E;
            public const Int32 BIWEBSERVERENABLE = 0x10F;
            public const Int32 BIFACTORYID = 0x110;
            public const Int32 BIHTTPPORT = 0x111;
            public const Int32 BIHIDELOGINDLG = 0x112;
            public const Int32 BIACTUALDAQSCANRATE = 0x113;
            public const Int32 BIUSBQUERY = 0x114;
            public const Int32 BIDACXFERPRIMECOUNT = 0x115;
            public const Int32 BIEXTPOWERSTATE = 0x116;
            public const Int32 BICHANBWMODE = 0x117;
            public const Int32 BITEMPSCALE = 0x118;
            public const Int32 BICALDACVREF = 0x119;
            public const Int32 BIDACCALVOLT = 0x11A;
            public const Int32 BIUSERADCSETTLETIME = 0x11B;
            public const Int32 BIDACTRIGCOUNT = 0x11C;
            public const Int32 BIADTIMINGMODE = 0x11D;
            public const Int32 BIRTDCHANTYPE = 0x11E;
            public const Int32 BITERMINALCOUNTSTATUSENABLE = 0x11F;
            public const Int32 BIATRIGCALIBRATE = 0x120;
            public const Int32 BIADEXCITATION = 0x121;
            public const Int32 BIADBRIDGETYPE = 0x122;
            public const Int32 BIADRES = 0x123;
            public const Int32 BIDACRES = 0x124;
            public const Int32 BICALTIMEOUT = 0x125;
            public const Int32 BIADLOADCALCOEFS = 0x126;
            public const Int32 BIDACLOADCALCOEFS = 0x127;
            public const Int32 BICLOCKTIME = 0x128;
            public const Int32 BIBUTTONSTATE = 0x129;
            public const Int32 BIINTERFACEPATH = 0x12A;
            public const Int32 BIDACCALIBRATE = 0x12B;
            public const Int32 BIATRIGRANGE = 0x12C;
            public const Int32 BILEDPATTERN = 0x12D;
            public const Int32 BIADCAVGCOUNT = 0x12E;
            public const Int32 BIDEVINST = 0x12F;
            public const Int32 BIDIFILTERTIME = 0x130;
            public const Int32 BIDISTATERETENTION = 0x131;
            public const Int32 BIADXFERMODE = 0x132;
            public const Int32 BICTRTRIGCOUNT = 0x133;
            public const Int32 BIDAQITRIGCOUNT = 0x134;
            public const Int32 BIHASEXTINFO = 0x135;
            public const Int32 BINUMIODEVS = 0x136;
            public const Int32 BIIODEVTYPE = 0x137;
            public const Int32 BIADNUMCHANMODES = 0x138;
            public const Int32 BIADCHANMODE = 0x139;
            public const Int32 BIADNUMDIFFRANGES = 0x13A;
            public const Int32 BIADDIFFRANGE = 0x13B;
            public const Int32 BIADNUMSERANGES = 0x13C;
            public const Int32 BIADSERANGE = 0x13D;
            public const Int32 BIADNUMTRIGTYPES = 0x13E;
            public const Int32 BIADTRIGTYPE = 0x13F;
            public const Int32 BIADMAXRATE = 0x140;
            public const Int32 BIADMAXTHROUGHPUT = 0x141;
            public const Int32 BIADMAXBURSTRATE = 0x142;
            public const Int32 BIADMAXBURSTTHROUGHPUT = 0x143;
            public const Int32 BIADHASPACER = 0x144;
            public const Int32 BIADCHANTYPES = 0x145;
            public const Int32 BIADSCANOPTIONS = 0x146;
            public const Int32 BIADMAXSEQUEUELENGTH = 0x147;
            public const Int32 BIADMAXDIFFQUEUELENGTH = 0x148;
            public const Int32 BIADQUEUETYPE = 0x149;
            public const Int32 BIADQUEUELIMIT = 0x14A;
            public const Int32 BIDACHASPACER = 0x14B;
            public const Int32 BIDACSCANOPTIONS = 0x14C;
            public const Int32 BIDACFIFOSIZE = 0x14D;
            public const Int32 BIDACNUMRANGES = 0x14E;
            public const Int32 BIDACDEVRANGE = 0x14F;
            public const Int32 BIDACNUMTRIGTYPES = 0x150;
            public const Int32 BIDACTRIGTYPE = 0x151;
            public const Int32 BIDAQAMISUPPORTED = 0x152;
            public const Int32 BIDISCONNECT = 0x154;
            public const Int32 BINETCONNECTCODE = 0x155;
            public const Int32 BIDITRIGCOUNT = 0x157;
            public const Int32 BIDOTRIGCOUNT = 0x158;
            public const Int32 BIPATTERNTRIGPORT = 0x159;
            public const Int32 BICHANTCTYPE = 0x15B;
            public const Int32 BIEXTINPACEREDGE = 0x15C;
            public const Int32 BIEXTOUTPACEREDGE = 0x15D;
            public const Int32 BIINPUTPACEROUT = 0x15E;
            public const Int32 BIOUTPUTPACEROUT = 0x15F;
            public const Int32 BITEMPAVG = 0x160;
            public const Int32 BIEXCITATION = 0x161;
            public const Int32 BICHANBRIDGETYPE = 0x162;
            public const Int32 BIADCHANTYPE = 0x163;
            public const Int32 BICHANRTDTYPE = 0x164;
            public const Int32 BIDEVUNIQUEID = 0x165;
            public const Int32 BIUSERDEVID = 0x166;
            public const Int32 BIDEVVERSION = 0x167;
            public const Int32 BITERMCOUNTSTATBIT = 0x168;
            public const Int32 BIDETECTOPENTC = 0x169;
            public const Int32 BIADDATARATE = 0x16A;
            public const Int32 BIDEVSERIALNUM = 0x16B;
            public const Int32 BIDEVMACADDR = 0x16C;
            public const Int32 BIUSERDEVIDNUM = 0x16D;
            public const Int32 BINETBIOSNAME = 0x16E;
            public const Int32 BIDISCANOPTIONS = 0x16F;
            public const Int32 BIDOSCANOPTIONS = 0x170;
            public const Int32 BICTRSCANOPTIONS = 0x171;
            public const Int32 BIDAQISCANOPTIONS = 0x172;
            public const Int32 BIDAQOSCANOPTIONS = 0x173;
            public const Int32 BIDEVCLASS = 0x174;
            public const Int32 BIADAIMODE = 0x175;
            public const Int32 BIDEMOSOURCE = 0x400;
            public const Int32 BIACHANS = 0x402;
            public const Int32 BIINUMCHANS = 0x403;
            public const Int32 BICURRENTGAIN = 0x404;
            public const Int32 BIENETCONFIGSTATE = 0x407;

            public const Int32 DIBASEADR = 0x0;
            public const Int32 DIINITIALIZED = 0x1;
            public const Int32 DIDEVTYPE = 0x2;
            public const Int32 DIMASK = 0x3;
            public const Int32 DIREADWRITE = 0x4;
            public const Int32 DICONFIG = 0x5;
            public const Int32 DINUMBITS = 0x6;
            public const Int32 DICURVAL = 0x7;
            public const Int32 DIINMASK = 0x8;
            public const Int32 DIOUTMASK = 0x9;
            public const Int32 DIINITPORTVAL = 0xA;

            public const Int32 CIBASEADR = 0x0;
            public const Int32 CIINITIALIZED = 0x1;
            public const Int32 CICTRTYPE = 0x2;
            public const Int32 CICTRNUM = 0x3;
            public const Int32 CICONFIGBYTE = 0x4;

            public const Int32 XIBOARDTYPE = 0x0;
            public const Int32 XIMUX_AD_CHAN1 = 0x1;
            public const Int32 XIMUX_AD_CHAN2 = 0x2;
            public const Int32 XIRANGE1 = 0x3;
            public const Int32 XIRANGE2 = 0x4;
            public const Int32 XICJCCHAN = 0x5;
            public const Int32 XITHERMTYPE = 0x6;
            public const Int32 XINUMEXPCHANS = 0x7;
            public const Int32 XIPARENTBOARD = 0x8;
            public const Int32 XISPARE0 = 0x9;
            public const Int32 XI5VOLTSOURCE = 0x64;
            public const Int32 XICHANCONFIG = 0x65;
            public const Int32 XIVSOURCE = 0x66;
            public const Int32 XIVSELECT = 0x67;
            public const Int32 XICHGAIN = 0x68;
            public const Int32 XIGND = 0x69;
            public const Int32 XIVADCHAN = 0x6A;
            public const Int32 XIRESISTANCE = 0x6B;
            public const Int32 XIFACGAIN = 0x6C;
            public const Int32 XICUSTOMGAIN = 0x6D;
            public const Int32 XICHCUSTOM = 0x6E;
            public const Int32 XIIEXE = 0x6F;

            /// <summary>
            /// These MI items start at 0x64, unlike the BI, DI and CI groups that start at 0.
            /// </summary>
            public const Int32 MIBASEADR = 0x64;
            public const Int32 MIINTLEVEL = 0x65;
            public const Int32 MIMEMSIZE = 0x66;
            public const Int32 MIMEMCOUNT = 0x67;
        }

        public static class ConfigValue
        {
            // ***************  AI_CHAN_TYPE Values ***************
            // All values from 0 to 99 are reserved for voltages
            public const Int32 AI_CHAN_TYPE_VOLTAGE = 0x0;

            // All values from 100 to 199 are reserved for current readings
            public const Int32 AI_CHAN_TYPE_CURRENT = 0x64;

            // All Values from 200 to 299 are reserved for 2, 3 and 4 wire resistance
            public const Int32 AI_CHAN_TYPE_RESISTANCE_10K4W = 0xC9;
            public const Int32 AI_CHAN_TYPE_RESISTANCE_1K4W = 0xCA;
            public const Int32 AI_CHAN_TYPE_RESISTANCE_10K2W = 0xCB;
            public const Int32 AI_CHAN_TYPE_RESISTANCE_1K2W = 0xCC;

            // All Values from 300 to 399 are reserved for thermocouples
            public const Int32 AI_CHAN_TYPE_TC = 0x12C;

            // All Values from 400 to 499 are reserved for 3 and 4 wire RTDs
            public const Int32 AI_CHAN_TYPE_RTD_1000OHM_4W = 0x191;
            public const Int32 AI_CHAN_TYPE_RTD_100OHM_4W = 0x192;
            public const Int32 AI_CHAN_TYPE_RTD_1000OHM_3W = 0x193;
            public const Int32 AI_CHAN_TYPE_RTD_100OHM_3W = 0x194;

            // All Values from 500 to 599 are reserved for various strain sensors (including bridge type)
            public const Int32 AI_CHAN_TYPE_QUART_BRIDGE_350OHM = 0x1F5;
            public const Int32 AI_CHAN_TYPE_QUART_BRIDGE_120OHM = 0x1F6;
            public const Int32 AI_CHAN_TYPE_HALF_BRIDGE = 0x1F7;
            public const Int32 AI_CHAN_TYPE_FULL_BRIDGE_62PT5mVV = 0x1F8;
            public const Int32 AI_CHAN_TYPE_FULL_BRIDGE_7PT8mVV = 0x1F9;
        }

        #endregion

        #region Structures

        /// <summary>
        /// Return structure for a device that has been discovered through the inventory process
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DaqDeviceDescriptor_Struct
        {
            /// <summary>
            /// The product name
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string ProductName;
            /// <summary>
            /// The driver assigned unique id pertaining to the product name
            /// </summary>
            public uint ProductId;
            /// <summary>
            /// The device interface type, USBIfc; PCIIfc; AnyIfc
            /// </summary>
            public uint InterfaceType;
            /// <summary>
            /// valid in Windows environment only
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string DeviceString;
            /// <summary>
            /// unique serial number
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string UniqueId;
            /// <summary>
            /// equivalently named statistics field
            /// </summary>
            public long NUID;
            /// <summary>
            /// reserved for future use
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string Reserved;

            /// <summary>
            /// Initializes a new instance of the struct from a public .NET API friendly struct.
            /// </summary>
            /// <param name="other">The other.</param>
            public DaqDeviceDescriptor_Struct(DaqDeviceDescriptor other)
            {
                // Strings longer than their SizeConst are truncated when the struct is marshalled
                // to native memory. A null string field marshals as empty text.
                ProductName = other.ProductName;
                ProductId = other.ProductId;
                InterfaceType = other.InterfaceType;
                DeviceString = other.DeviceString;
                UniqueId = other.UniqueId;
                NUID = other.NUID;
                Reserved = other.Reserved;
            }

            /// <summary>
            /// Converts to managed descriptor.
            /// </summary>
            /// <returns>Public .NET API friendly struct</returns>
            public DaqDeviceDescriptor ToManagedDescriptor()
            {
                // The copy is made after native marshalling, so the returned object has no tie to
                // unmanaged memory and can outlive the inventory buffer.
                return new DaqDeviceDescriptor
                {
                    ProductName = this.ProductName,
                    ProductId = this.ProductId,
                    InterfaceType = this.InterfaceType,
                    DeviceString = this.DeviceString,
                    UniqueId = this.UniqueId,
                    NUID = this.NUID,
                    Reserved = this.Reserved
                };
            }
        }

        /// <summary>
        /// Public .NET API friendly struct that corresponds to a DAQami device on the network.
        /// </summary>
        public class DaqDeviceDescriptor
        {
            /// <summary>
            /// Gets or sets the name of the product.
            /// </summary>
            /// <value>
            /// The name of the product.
            /// </value>
            public string ProductName { get; set; }
            /// <summary>
            /// Gets or sets the product id.
            /// </summary>
            /// <value>
            /// The product id.
            /// </value>
            public uint ProductId { get; set; }
            /// <summary>
            /// Gets or sets the type of the interface.
            /// </summary>
            /// <value>
            /// The type of the interface.
            /// </value>
            public uint InterfaceType { get; set; }
            /// <summary>
            /// Gets or sets the device string.
            /// </summary>
            /// <value>
            /// The device string.
            /// </value>
            public string DeviceString { get; set; }
            /// <summary>
            /// Gets or sets the unique id.
            /// </summary>
            /// <value>
            /// The unique id.
            /// </value>
            public string UniqueId { get; set; }
            /// <summary>
            /// Gets or sets the nuid.
            /// </summary>
            /// <value>
            /// The nuid.
            /// </value>
            public long NUID { get; set; }
            /// <summary>
            /// Gets or sets the reserved.
            /// </summary>
            /// <value>
            /// The reserved.
            /// </value>
            public string Reserved { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="DaqDeviceDescriptor"/> class.
            /// </summary>
            public DaqDeviceDescriptor(){}
        }

        #endregion
    }
}
