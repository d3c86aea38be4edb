/*
 * Wraps a native content plugin DLL: it loads the library with LoadLibrary, looks up exported
 * functions by name with GetProcAddress, and calls them through marshalled delegates. Callers are
 * expected to call Load first, then GetFields to enumerate the plugin's fields into
 * plugFieldsList, and then GetValue for a field index and file. GetValue turns the raw bytes the
 * plugin writes into display text, using the type code and units recorded during enumeration. The
 * module handle in pDll is shared by all calls until Free releases it. Most failures come back as
 * an empty string or fixed fallback text rather than an exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace ComparerCmd
{
    /// <summary>
    /// Holds a field name and its value as text; the constructor stores both as given.
    /// </summary>
    public class FieldInfo
    {
        public String _fname;
        public String _fvalue;

        public FieldInfo(String fname, String fvalue)
        {
            _fname = fname;
            _fvalue = fvalue;
        }
    }

    internal class Plugin
    {
        /// <summary>
        /// Describes one enumerated plugin field: its name, the buffer length used when reading it,
        /// its type code and its units text.
        /// </summary>
        internal class PlugField
        {
            public String _name = "";
            /// <summary>
            /// Byte length of the value buffer in GetValue; GetFields stores 1024 for every field.
            /// </summary>
            public int _max;
            /// <summary>
            /// The positive return code of ContentGetSupportedField, matched in GetValue against
            /// FieldType values or the extra code 10.
            /// </summary>
            public int _type;
            /// <summary>
            /// Units text; for multiple choice fields it is split on '|' into option names. It
            /// stays empty when the three-argument constructor is used.
            /// </summary>
            public String _units = "";

            public PlugField(String name, int max, int type)
            {
                _name = name;
                _max = max;
                _type = type;
            }

            public PlugField(String name, int max, int type, String units)
            {
                _name = name;
                _max = max;
                _type = type;
                _units = units;
            }
        }
        /// <summary>
        /// Used as the byte size of the native buffers and as the StringBuilder capacity.
        /// </summary>
        private const int MAX_PATH = 1024;
        /// <summary>
        /// Module handle set by Load and read by every other call; GetDetect and GetFields treat
        /// IntPtr.Zero as nothing loaded.
        /// </summary>
        private IntPtr pDll;
        /// <summary>
        /// Overwritten by each export lookup, so it only holds the most recent function address.
        /// </summary>
        private IntPtr pAddressOfFunctionToCall;
        /// <summary>
        /// Null until GetFields runs, and GetValue indexes it directly, so GetFields must run
        /// first. A field's position in the list equals the index the plugin was asked for.
        /// </summary>
        public List<PlugField> plugFieldsList;

        /// <summary>
        /// The StringBuilders passed for name and units need capacity of at least maxlen, because
        /// the plugin writes into them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ContentGetSupportedField(int FieldIndex, StringBuilder FieldName, StringBuilder Units, int maxlen);
        /// <summary>
        /// The byte array reaches the plugin as a pointer to its first element, and the value is
        /// written into it. UnitIndex selects an option for multiple choice fields.
        /// </summary>
        private delegate int ContentGetValue(String FileName, int FieldIndex, int UnitIndex, [MarshalAs(UnmanagedType.LPArray)] byte[] bajty, int maxlen, int flags);
        private delegate void ContentGetDetectString([MarshalAs(UnmanagedType.LPArray)] byte[] detstr, int maxlen);



        /// <summary>
        /// Compared with the int type codes the plugin returns; 0 marks the end of the field list.
        /// </summary>
        public enum FieldType
        {
            ft_nomorefields = 0,
            ft_numeric_32 = 1,
            ft_numeric_64 = 2,
            ft_numeric_floating = 3,
            ft_date = 4,
            ft_time = 5,
            ft_boolean = 6,
            ft_multiplechoice = 7,
            ft_string = 8,
            ft_fulltext = 9
        }

        /// <summary>
        /// Three 16-bit fields in sequence (6 bytes), copied from the start of the value buffer by
        /// RawDeserialize.
        /// </summary>
        public struct PlugDate
        {
            public UInt16 wYear;
            public UInt16 wMonth;
            public UInt16 wDay;
        };

        public struct PlugTime
        {
            public UInt16 wHour;
            public UInt16 wMinute;
            public UInt16 wSecond;
        };

        /// <summary>
        /// Returns the module handle, or IntPtr.Zero when LoadLibrary fails or throws; the handle
        /// is stored even when it is zero.
        /// </summary>
        public IntPtr Load(String dllToLoad)
        {
            try
            {
                pDll = NativeMethods.LoadLibrary(dllToLoad);
                return pDll;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns FreeLibrary's result for the stored handle, or false if the call throws.
        /// </summary>
        public Boolean Free()
        {
            try
            {
                return NativeMethods.FreeLibrary(pDll);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return false;
        }


        /// <summary>
        /// Returns an empty string when no library is loaded or the export is absent. Otherwise all
        /// 1024 bytes are decoded with Encoding.Default, so the text also contains characters
        /// decoded from the bytes after the string.
        /// </summary>
        public String GetDetect()
        {
            if (pDll != IntPtr.Zero)
            {
                pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, "ContentGetDetectString");
                if (pAddressOfFunctionToCall != IntPtr.Zero)
                {
                    ContentGetDetectString getDetectStringFun = (ContentGetDetectString)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(ContentGetDetectString));

                    byte[] b = new byte[MAX_PATH];
                    // Zeroing the first byte makes the buffer an empty string if the plugin writes
                    // nothing.
                    b[0] = 0;
                    getDetectStringFun(b, MAX_PATH);
                    return System.Text.Encoding.Default.GetString(b);
                }
            }
            return "";
        }

        public String GetFields()
        {
            String lines = "";
            // The list is replaced on every call, so fields from an earlier enumeration are
            // dropped.
            plugFieldsList = new List<PlugField>();
            if (pDll != IntPtr.Zero)
            {
                pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, "ContentGetSupportedField");
                if (pAddressOfFunctionToCall != IntPtr.Zero)
                {
                    try
                    {
                        ContentGetSupportedField supField = (ContentGetSupportedField)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(ContentGetSupportedField));

                        Int32 fieldIndex = 0;
                        Int32 maxlen = MAX_PATH;
                        StringBuilder cellVal = new StringBuilder(String.Empty);
                        StringBuilder fieldUnits = new StringBuilder(String.Empty);
                        cellVal.Capacity = MAX_PATH;
                        fieldUnits.Capacity = MAX_PATH;
                        Int32 rc = 0;
                        // A positive rc means the index exists and rc is its type code; 0 or a
                        // negative value ends the loop. For example, a plugin with two fields
                        // answers indexes 0 and 1 and returns 0 at index 2, leaving two entries.
                        // The builders are reused, so each call overwrites the previous name and
                        // units.
                        while ((rc = supField(fieldIndex, cellVal, fieldUnits, maxlen)) > 0)
                        {
                            // Each line is name, units, buffer length and type code separated by
                            // tabs, e.g. a string field gives "name\tunits\t1024\t8\r\n".
                            lines = lines + cellVal + "\t" + fieldUnits + "\t" + maxlen.ToString() + "\t" + rc.ToString() + "\r\n";
                            plugFieldsList.Add(new PlugField(cellVal.ToString(), maxlen, rc, fieldUnits.ToString()));
                            fieldIndex++;
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is printed, and the text and list entries built before it
                        // are kept and returned.
                        Console.WriteLine(e.ToString());
                    }
                    return lines;
                }
            }
            return "";
        }

        public String GetValue(int nr, String file)
        {
            // Each field's length comes from the maxlen passed to the plugin during enumeration. A zero
            // is replaced with 1024 so the buffer is never empty and b[0] can be written.
            int _max = plugFieldsList[nr]._max;
            if (_max == 0)
            {
                _max = MAX_PATH;
            }
            int _type = plugFieldsList[nr]._type;


            // The export is looked up on every call, and an empty string is returned when it is
            // missing.
            pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, "ContentGetValue");
            if (pAddressOfFunctionToCall != IntPtr.Zero)
            {
                ContentGetValue getValFun = (ContentGetValue)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(ContentGetValue));
                String result = "";
                try
                {
                    byte[] b = new byte[_max];
                    b[0] = 0;
                    // Asks for option 0 with flags 0; a negative rc yields an empty string instead
                    // of decoding.
                    int rc = getValFun(file, nr, 0, b, _max, 0);

                    if (rc >= 0)
                    {
                        switch (_type)
                        {
                            case (int)FieldType.ft_nomorefields:
                                result = "not a String (ft_nomorefields)";
                                break;
                            case (int)FieldType.ft_string:
                                // Decodes the whole _max-byte buffer, not only up to the first
                                // zero byte.
                                result = System.Text.Encoding.Default.GetString(b);
                                break;
                            case (int)FieldType.ft_numeric_32:
                                // BitConverter reads the first 4 bytes in the machine's byte
                                // order, which is little-endian on x86 and x64.
                                Int32 ic = BitConverter.ToInt32(b, 0);
                                result = ic.ToString();
                                break;
                            case (int)FieldType.ft_numeric_64:
                                Int64 lc = BitConverter.ToInt64(b, 0);
                                result = lc.ToString();
                                break;
                            case (int)FieldType.ft_numeric_floating:
                                try
                                {
                                    double fc = BitConverter.ToDouble(b, 0);
                                    result = fc.ToString();
                                }
                                catch {
                                    result = "not a String (ft_numeric_floating)";
                                }
                                break;
                            case (int)FieldType.ft_date:
                                {
                                    try
                                    {
                                        // RawDeserialize returns null when the buffer is shorter
                                        // than 6 bytes; unboxing that null throws and leads to the
                                        // generic fallback text.
                                        PlugDate pdc = (PlugDate)RawDeserialize(b, 0, typeof(PlugDate));
                                        DateTime dc = new DateTime(pdc.wYear, pdc.wMonth, pdc.wDay);
                                        result = dc.ToShortDateString();
                                    }
                                    catch (ArgumentOutOfRangeException e)
                                    {
                                        // DateTime rejects impossible dates, e.g. month 0 or April
                                        // 31, and those show as "UNKNOWN".
                                        result = "UNKNOWN";
                                    }
                                    catch (Exception e)
                                    {
                                        result = "not a String (ft_date )";
                                    }
                                    break;
                                }
                            case (int)FieldType.ft_time:
                                {
                                    try
                                    {
                                        PlugTime plgt = (PlugTime)RawDeserialize(b, 0, typeof(PlugTime));
                                        // Each part is zero-padded, so hour 9, minute 5 and second
                                        // 30 give "09:05:30".
                                        result = CorrectTimeNumber(plgt.wHour) + ":" + CorrectTimeNumber(plgt.wMinute) + ":" + CorrectTimeNumber(plgt.wSecond);
                                    }
                                    catch (Exception ee)
                                    {
                                        result =  "not a String (ft_time)";
                                    }
                                    break;
                                }
                            case (int)FieldType.ft_boolean:
                                // Only the first byte is read, and any non-zero value gives
                                // "True".
                                Boolean bc = BitConverter.ToBoolean(b, 0);
                                result = bc.ToString();
                                break;
                            case (int)FieldType.ft_multiplechoice:
                                {
                                    try
                                    {
                                        // The plugin is asked again once per option, with
                                        // UnitIndex j, and the first option whose Int32 result is
                                        // non-zero wins. With units "A|B|C", if option 0 reads 0
                                        // and option 1 reads 1, the result is "B". If no option is
                                        // non-zero the result stays empty. The buffer is reused
                                        // between calls without being cleared.
                                        String[] units = plugFieldsList[nr]._units.Split('|'); 
                                        for (int j = 0; j < units.Length; j++)
                                        {
                                            rc = getValFun(file, nr, j, b, _max, 0);
                                            if (rc >= 0)
                                            {
                                                int it = BitConverter.ToInt32(b, 0);
                                                if (it == 0)
                                                {
                                                    continue;
                                                }
                                                result = units[j];
                                                // This break only leaves the for loop; the switch is
                                                // left by the break after the try block.
                                                break;
                                            }
                                            else
                                            {
                                                result = "";
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e.ToString());
                                        result = "not a String (ft_multiplechoice)";
                                    }
                                    break;
                                }
                            case (int)FieldType.ft_fulltext:
                                {
                                    try
                                    {
                                        result = System.Text.Encoding.Default.GetString(b);                                      
                                        // Keeps the first 256 characters; if the decoded text is
                                        // shorter, Substring throws and the fallback text is
                                        // returned.
                                        result = result.Substring(0, 256 );                                        
                                        result = result.Replace("\r\n", " ");                                       
                                    }
                                    catch (Exception ee)
                                    {                                      
                                        result = "not a String (ft_fulltext)";
                                    }
                                    break;
                                }
                            // Type code 10 is read as a FILETIME structure, which the FieldType enum
                            // does not list.
                            case 10:
                                {
                                    try
                                    {
                                        System.Runtime.InteropServices.FILETIME dc = (System.Runtime.InteropServices.FILETIME)RawDeserialize(b, 0, typeof(System.Runtime.InteropServices.FILETIME));
                                        
                                        // A zero high part is shown as an empty value rather than
                                        // converted.
                                        if (dc.dwHighDateTime == 0)
                                        {
                                            result = "";
                                        }
                                        else
                                        {
                                            // The uint cast stops sign extension: a low part of -1
                                            // (0xFFFFFFFF) would otherwise set all upper 32 bits.
                                            // FromFileTime treats the value as 100-nanosecond
                                            // ticks since 1601 UTC and returns local time.
                                            DateTime dateValue = DateTime.FromFileTime(((long)dc.dwHighDateTime << 32) | (uint)dc.dwLowDateTime); 
                                            result = dateValue.ToShortDateString() + " " + dateValue.ToShortTimeString();
                                        }
                                    }
                                    catch (Exception ee)
                                    {
                                        result = "not a String (ft_datetime)";
                                    }
                                    break;
                                }
                            default:
                                result = "NOT STRING";
                                break;
                        }

                    }
                    else
                    {
                        result = "";
                    }
                }
                catch (Exception e)
                {
                    // Any exception while calling the plugin or decoding the value produces an
                    // empty string.
                    result = "";
                }

                return result;
            }
            return "";
        }

        /// <summary>
        /// Pads 0 to 9 with a leading zero, e.g. 7 becomes "07"; 10 and above and negative values
        /// are returned unchanged.
        /// </summary>
        private String CorrectTimeNumber(int nr)
        {
            if (nr < 10 && nr >= 0)
            {
                return "0" + nr.ToString();
            }
            else
            {
                return nr.ToString();
            }
        }

        /// <summary>
        /// Copies the bytes into unmanaged memory and reads them back as a structure of anyType,
        /// returned boxed. It returns null when the structure is larger than the array, e.g. an
        /// 8-byte FILETIME from a 6-byte array.
        /// </summary>
        public static Object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            int rawsize = Marshal.SizeOf(anyType);
            if (rawsize > rawData.Length)
            {
                return null;
            }
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawData, position, buffer, rawsize);
            Object retobj = Marshal.PtrToStructure(buffer, anyType);
            // Freeing after PtrToStructure is possible because the returned object already holds
            // its own copy of the values.
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }
    }

    /// <summary>
    /// kernel32 imports: LoadLibrary and GetProcAddress return IntPtr.Zero on failure, and
    /// FreeLibrary returns false.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);
    }
}
