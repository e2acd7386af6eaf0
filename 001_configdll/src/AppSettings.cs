using System;
using System.Xml;

namespace PellaRen
{
    /// <summary>
    /// Access application preferences
    /// Note that these settings are not per user but per application.
    /// They are not private to a Windows user but to the NAHIMIC System!
    /// </summary>
    static class AppSettings
    {
        static string settingsFileName = "app.pref";
        /// <summary>
        /// Built once from App.settingsFolderPath when this class is first used, so later changes
        /// to that field are not seen here.
        /// </summary>
        static string settingsFilePath = App.settingsFolderPath + "\\" + settingsFileName;

        /// <summary>
        /// Serializes reads and writes of the file within this process only; other processes are
        /// not held off.
        /// </summary>
        static object mutex = new object();

        /// <summary>
        /// Determin if the application should show a non debian 5.1 virtyal surround headphones warning
        /// </summary>
        public static bool ShowVirtualSurroundWarning
        {
            get { return readXmlData<bool>("ShowVirtualSurroundWarning", true); }
            set { writeXmlData<bool>("ShowVirtualSurroundWarning", value); }
        }

        /// <summary>
        /// Determine id the Application should display the Help window at startup.
        /// </summary>
        public static bool ShowHelpWindowAtStartup
        {
            get { return readXmlData<bool>("ShowHelpWindowAtStartup", true); }
            set { writeXmlData<bool>("ShowHelpWindowAtStartup", value); }
        }

        /// <summary>
        /// The product version
        /// </summary>
        public static string CurrentVersion
        {
            get { return ProductInfos.ProductAssemblyInfos.g_sAssemblyVersion; }
        }

        #region private members
        private static T readXmlData<T>(string name, T defaultValue)
        {
            // Read a xml value in the UserConfig xml file with mutual exclusion
            lock (mutex)
            {
                T value = defaultValue;

                try
                {
                    using XmlTextReader xmlReader = new XmlTextReader(settingsFilePath);
                    // Keeps the reader from fetching external resources the file might refer to.
                    xmlReader.XmlResolver = null;

                    // Takes the first node of that name at any depth. A missing or malformed file
                    // ends up in the catch and gives defaultValue.
                    while (xmlReader.Read())
                    {
                        xmlReader.MoveToElement();
                        if (xmlReader.Name.Equals(name))
                        {
                            // An element that is present but whose Value is missing or unparsable
                            // yields default(T), which for bool is false, not defaultValue.
                            value = AppSettings.Parse<T>(xmlReader.GetAttribute("Value"));
                            break;
                        }
                    }
                    xmlReader.Close();
                }
                catch (Exception) { }
                return value;
            }
        }
        private static void writeXmlData<T>(string name, T value)
        {
            // Write a xml value in the UserConfig xml file with mutual exclusion
            lock (mutex)
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                try
                {
                    // A file that is missing or fails to load is replaced by a fresh Settings
                    // root, so the save then keeps only this value and later ones.
                    xmlDoc.Load(settingsFilePath);
                }
                catch
                {
                    XmlElement root = xmlDoc.CreateElement("Settings");
                    xmlDoc.AppendChild(root);
                }

                XmlNode nodeRoot = xmlDoc.DocumentElement;
                // name is used as an XPath step under the root, so it must be a plain element
                // name.
                XmlNode valueNode = nodeRoot.SelectSingleNode(name);

                if (valueNode != null)
                {
                    // bool.ToString gives True or False, which Parse reads back with the invariant
                    // culture.
                    valueNode.Attributes["Value"].Value = value.ToString();
                }
                else
                {
                    XmlElement newNode = xmlDoc.CreateElement(name);
                    newNode.SetAttribute("Value", value.ToString());
                    nodeRoot.AppendChild(newNode);
                }

                try
                {
                    // A failed save is dropped silently, and the caller cannot tell whether the
                    // value was kept.
                    xmlDoc.Save(settingsFilePath);
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Generic parse utility
        /// </summary>
        /// <typeparam name="T">Type to parse</typeparam>
        /// <param name="value">string to parse</param>
        /// <returns>object</returns>
        public static T Parse<T>(string value)
        {
            try
            {
                // Get the type converter for the specified type T
                System.ComponentModel.TypeConverter typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));

                // Convert the string to the parse object type and cast it to the
                // parsed type (T)
                object objParsedValue = typeConverter.ConvertFromString(
                    // ITypeDescriptorContext: 
                    // Unused context information (always set to null in this case)
                    null,
                    // CultureInfo:
                    // Always invariant culture because the data is stored
                    // in a file and not used for user display purpose
                    System.Globalization.CultureInfo.InvariantCulture, value);

                return (T)objParsedValue;
            }
            catch (Exception) { }

            // Any conversion failure, including a null string, ends here with default(T).
            return default(T);
        }
        #endregion
    }
}
