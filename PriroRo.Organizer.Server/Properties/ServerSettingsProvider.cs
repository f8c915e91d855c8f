using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

namespace PriroRo.Organizer.Server.Properties
{
    /// <summary>
    /// Keeps the settings in CommonApplicationData\priroRo LLC\priroRo Organizer Server\
    /// PriroRo.Organizer.Server.settings: a root element with one element per setting, where the
    /// backup, restore and migration tools read LocalPath and ConnectionString.
    /// </summary>
    public class ServerSettingsProvider : SettingsProvider
    {
        private static string SettingsFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "priroRo LLC", "priroRo Organizer Server", "PriroRo.Organizer.Server.settings");
            }
        }

        public override string ApplicationName { get; set; }

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        /// <summary>
        /// A setting that the file does not hold keeps its default value.
        /// </summary>
        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XElement root = File.Exists(SettingsFile) ? XElement.Load(SettingsFile) : new XElement("Settings");
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                XElement stored = root.Element(property.Name);
                if (stored != null)
                {
                    value.SerializedValue = stored.Value;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            XElement root = File.Exists(SettingsFile) ? XElement.Load(SettingsFile) : new XElement("Settings");
            foreach (SettingsPropertyValue value in collection)
            {
                root.SetElementValue(value.Name, Convert.ToString(value.PropertyValue, CultureInfo.InvariantCulture));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            root.Save(SettingsFile);
        }
    }
}
