/*
 * Holds the plug-in's account settings. The static constructor loads them once from
 * CalendarOptions.dat beside the assembly by XML deserialization. It falls back to empty settings
 * when the file is missing, and also, after showing the error, when the file can't be read.
 * SaveData writes the settings back. The password reaches the file only in encrypted form through
 * ProtectedPassword, so only the same Windows user can read it back. Calendar and the quick-add
 * code build a CalendarService with credentials from these values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Google.GData.Calendar;

namespace FARRGoogleCalendar
{
    static class CalendarHelper
    {
        private static OptionsData m_OptionsData;

        static CalendarHelper()
        {
            string Filename = FARRTunes.Constants.GetLocalPath(FARRTunes.Constants.OptionsFile);

            if (File.Exists(Filename))
            {
                TextReader readerStream = null;

                try
                {
                    readerStream = new StreamReader(Filename);
                    XmlSerializer serializer = new XmlSerializer(typeof(OptionsData));
                    // XmlResolver is null, so the reader fetches no external entities or DTD
                    // references.
                    m_OptionsData = (OptionsData)serializer.Deserialize(XmlReader.Create(readerStream, new XmlReaderSettings { XmlResolver = null }));
                }
                catch (Exception e)
                {
                    MessageBox.Show("Error in CalendarOptions.dat file. It will be recreated: " + 
                                    "\r\n\r\n" +
                                    e.ToString());
                }
                finally
                {
                    if (readerStream != null)
                    {
                        readerStream.Close();
                    }
                }
            }

            // Reached with null when the file is absent or deserialization failed.
            if (m_OptionsData == null)
            {
                m_OptionsData = new OptionsData();
            }
        }

        public static void SaveData()
        {
            TextWriter writeStream = new StreamWriter(FARRTunes.Constants.GetLocalPath(FARRTunes.Constants.OptionsFile));
            XmlSerializer serializer = new XmlSerializer(typeof(OptionsData));
            // Each save re-encrypts the password through ProtectedPassword's getter.
            serializer.Serialize(writeStream, m_OptionsData);
            writeStream.Close();
        }

        public static CalendarService Calendar
        {
            get
            {
                // A new service object with credentials is built on every read of this property.
                CalendarService calendarService = new CalendarService(FARRTunes.Constants.GoogleServiceName);
                calendarService.setUserCredentials(m_OptionsData.Username, m_OptionsData.Password);
                return calendarService;
            }
        }

        public static OptionsData Options
        {
            get { return m_OptionsData; }
        }
    }



    [Serializable]
    public class OptionsData
    {
        string m_Username;
        string m_Password;
        string m_CurrentURI;
        /// <summary>
        /// This is a public field, so XmlSerializer saves and restores it along with the
        /// properties.
        /// </summary>
        public List<CalendarURL> CalendarURIs = new List<CalendarURL>();

        public string Username
        {
            get { return m_Username; }
            set { m_Username = value; }
        }

        /// <summary>
        /// Kept in memory only; the file holds ProtectedPassword.
        /// </summary>
        [XmlIgnore]
        public string Password
        {
            get { return m_Password; }
            set { m_Password = value; }
        }

        /// <summary>
        /// The password encrypted for the current Windows user (DPAPI), in base64.
        /// </summary>
        public string ProtectedPassword
        {
            // A null password is written as null, so no element is emitted. On load, Unprotect
            // fails for a file written by another Windows user, and the loader's catch turns that
            // into fresh settings.
            get { return m_Password == null ? null : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(m_Password), null, DataProtectionScope.CurrentUser)); }
            set { m_Password = value == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)); }
        }

        public string CurrentURI
        {
            get { return m_CurrentURI; }
            set { m_CurrentURI = value; }
        }
    }
}
