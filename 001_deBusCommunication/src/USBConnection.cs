/*
 * Exposes the native R1klib.dll functions to managed code through a single shared USBConnection.
 * Each public static extern declaration is matched by an instance method that calls it and passes
 * its int result back unchanged, so callers see exactly what the native library returns.
 * getInstance creates the only instance lazily, and its constructor calls R1kLib_Init. Its
 * finalizer ends the session through R1kLibCloseRadios, which reaches R1kLib_Close. The two
 * structs mirror native layouts that R1kLib_GetVersion and R1kLib_EnumerateRadioId fill in.
 */
using System;
using System.Runtime.InteropServices;

namespace deBusCommunication
{
    public class USBConnection
    {
        /// <summary>
        /// Each function is looked up by name in R1klib.dll with the default platform-invoke
        /// settings. The library is loaded on the first call to any of them, and a missing DLL
        /// surfaces then as DllNotFoundException.
        /// </summary>
        [DllImport("R1klib.dll")]
        public static extern int R1kLib_Init();

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_Close();

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_GetVersion(ref R1KLIB_VERSION ver);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_OpenRadio(UInt32 id);

        /// <summary>
        /// byte arrays are blittable, so the native side works on the managed array directly.
        /// length is passed separately and is not checked against buf.Length here.
        /// </summary>
        [DllImport("R1klib.dll")]
        public static extern int R1kLib_SendData(byte[] buf, UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_ReceiveData(byte[] buf, UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_NewDataAvailable(ref UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_NumAttachedRadios(ref UInt32 radios);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_EnumerateAttachedRadios(ref UInt32 radios);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_CloseRadios();

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_AttachedRadios(ref UInt32 count);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_AttachedRadioIds([In] UInt32[] buf, UInt32 bufLen);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_OpenRadioId(UInt32 id);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_CloseRadioId(UInt32 id);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_SendDataId(UInt32 id, byte[] buf, UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_ReceiveDataId(UInt32 id, byte[] buf, UInt32 length);

        /// <summary>
        /// Unlike R1kLib_ReceiveDataId, length is passed by reference, so the native side can write
        /// a value back through it.
        /// </summary>
        [DllImport("R1klib.dll")]
        public static extern int R1kLib_ReceiveDataIdNb(UInt32 id, byte[] buf, ref UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_NewDataAvailableId(UInt32 id, ref UInt32 length);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_GetRegisterId(UInt32 id, UInt32 key, ref UInt32 val);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_SetRegisterId(UInt32 id, UInt32 key, UInt32 val);

        [DllImport("R1klib.dll")]
        public static extern int R1kLib_EnumerateRadioId(UInt32 id, ref R1KLIB_RADIO_ENUM pEnum, UInt32 len);


        /// <summary>
        /// Fields are laid out sequentially in declaration order, as C# structs are by default, so
        /// the native side sees three consecutive 32-bit values.
        /// </summary>
        public struct R1KLIB_VERSION
        {
            public UInt32 major;
            public UInt32 minor;
            public UInt32 patch;
        };

        public struct R1KLIB_RADIO_ENUM
        {
            public UInt32 radioId;
            public UInt16 vid;
            public UInt16 pid;
            public UInt32 serialLen;
            /// <summary>
            /// Fixed-size inline buffers of 255 bytes keep the struct blittable but require
            /// compiling with unsafe code enabled.
            /// </summary>
            public unsafe fixed byte serial[255];
            public UInt32 descrLen;
            public unsafe fixed byte description[255];
        };

        // Singleton
        private static Object instanceLock = new Object();
        private static USBConnection instance = null;

        // Access for outside:
        public static USBConnection getInstance()
        {
            // The lock ensures that concurrent first calls create one instance and therefore call
            // R1kLib_Init only once through this class.
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new USBConnection();
                    return instance;
                }
                else
                {
                    return instance;
                }
            }
        }

        public int baudRate = 38400;

        // Constructor
        private USBConnection()
        {
            // Every use of the singleton is preceded by this initialisation call; its return value
            // is discarded.
            R1kLibInit();
        }

        // Destructor
        ~USBConnection()
        {
            // Runs only when the garbage collector finalizes the singleton. Since the static field
            // keeps it referenced, that does not happen before the process ends.
            R1kLibCloseRadios();
        }

        public int R1kLibInit()
        {
            return R1kLib_Init();
        }

        public int R1kLibClose()
        {
            return R1kLib_Close();
        }

        /// <summary>
        /// This method calls R1kLibClose and therefore R1kLib_Close.
        /// </summary>
        public int R1kLibCloseRadios()
        {
            return R1kLibClose();
        }

        public int R1kLibGetVersion(ref R1KLIB_VERSION ver)
        {
            return R1kLib_GetVersion(ref ver);
        }

        public int R1kLibOpenRadio(UInt32 id)
        {
            return R1kLib_OpenRadio(id);
        }

        public int R1kLibSendData(byte[] buf, UInt32 length)
        {
            return R1kLib_SendData(buf, length);
        }

        public int R1kLibReceiveData(byte[] buf, UInt32 length)
        {
            return R1kLib_ReceiveData(buf, length);
        }

        public int R1kLibNewDataAvailable(ref UInt32 length)
        {
            return R1kLib_NewDataAvailable(ref length);
        }

        public int R1kLibNumAttachedRadios(ref UInt32 length)
        {
            return R1kLib_NumAttachedRadios(ref length);
        }

        public int R1kLibEnumerateAttachedRadios(ref UInt32 length)
        {
            return R1kLib_EnumerateAttachedRadios(ref length);
        }

        public int R1kLibAttachedRadioIds([In] UInt32[] buf, UInt32 bufLen)
        {
            return R1kLib_AttachedRadioIds(buf, bufLen);
        }

        public int R1kLibOpenRadioId(UInt32 id)
        {
            return R1kLib_OpenRadioId(id);
        }

        public int R1kLibCloseRadioId(UInt32 id)
        {
            return R1kLib_CloseRadioId(id);
        }

        public int R1kLibSendDataId(UInt32 id, byte[] buf, UInt32 length)
        {
            return R1kLib_SendDataId(id, buf, length);
        }

        public int R1kLibReceiveDataId(UInt32 id, byte[] buf, UInt32 length)
        {
            return R1kLib_ReceiveDataId(id, buf, length);
        }

        public int R1kLibReceiveDataIdNb(UInt32 id, byte[] buf, ref UInt32 length)
        {
            return R1kLib_ReceiveDataIdNb(id, buf, ref length);
        }

        public int R1kLibNewDataAvailableId(UInt32 id, ref UInt32 length)
        {
            return R1kLib_NewDataAvailableId(id, ref length);
        }

        public int R1kLibAttachedRadios(ref UInt32 count)
        {
            return R1kLib_AttachedRadios(ref count);
        }

        public int R1kLibGetRegisterId(UInt32 id, UInt32 key, ref UInt32 val)
        {
            return R1kLib_GetRegisterId(id, key, ref val);
        }

        public int R1kLibSetRegisterId(UInt32 id, UInt32 key, UInt32 val)
        {
            return R1kLib_SetRegisterId(id, key, val);
        }

        public int R1kLibEnumerateRadioId(UInt32 id, ref R1KLIB_RADIO_ENUM pEnum, UInt32 len)
        {
            return R1kLib_EnumerateRadioId(id, ref pEnum, len);
        }
    }

} // deBusCommunication
