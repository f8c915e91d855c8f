// Stand-in for Westwind.Utilities.Configuration, which no registry serves: only the members this
// product calls. Settings are the public fields and writable properties of the configuration
// object, kept in an XML file; the properties named in PropertiesToEncrypt are stored encrypted
// (AES, key derived from EncryptionKey) and come back in plain text on reading.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Westwind.Utilities.Configuration
{
    public interface IConfigurationProvider
    {
        bool Read(AppConfiguration config);

        bool Write(AppConfiguration config);
    }

    public abstract class AppConfiguration
    {
        private IConfigurationProvider provider;

        public void Initialize(IConfigurationProvider provider = null, string sectionName = null, object configData = null)
        {
            this.provider = provider ?? OnCreateDefaultProvider(sectionName ?? GetType().Name, configData);
            Read();
        }

        public bool Read()
        {
            return Provider.Read(this);
        }

        public bool Write()
        {
            return Provider.Write(this);
        }

        private IConfigurationProvider Provider
        {
            get { return provider ?? (provider = OnCreateDefaultProvider(GetType().Name, null)); }
        }

        protected virtual IConfigurationProvider OnCreateDefaultProvider(string sectionName, object configData)
        {
            throw new NotSupportedException("A configuration class must create its provider.");
        }
    }

    public class XmlFileConfigurationProvider<TAppConfiguration> : IConfigurationProvider
        where TAppConfiguration : AppConfiguration, new()
    {
        public string XmlConfigurationFile { get; set; }

        public string EncryptionKey { get; set; }

        /// <summary>
        /// Comma separated property names.
        /// </summary>
        public string PropertiesToEncrypt { get; set; }

        /// <summary>
        /// Loads the file over the object's values; a missing file leaves them as they are.
        /// </summary>
        public bool Read(AppConfiguration config)
        {
            if (!File.Exists(XmlConfigurationFile))
                return false;

            TAppConfiguration stored;
            using (var stream = File.OpenRead(XmlConfigurationFile))
            {
                stored = (TAppConfiguration)new XmlSerializer(typeof(TAppConfiguration)).Deserialize(stream);
            }
            foreach (var property in EncryptedProperties())
            {
                property.SetValue(stored, Decrypt((string)property.GetValue(stored)));
            }
            foreach (var field in typeof(TAppConfiguration).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(config, field.GetValue(stored));
            }
            foreach (var property in SettingProperties())
            {
                property.SetValue(config, property.GetValue(stored));
            }
            return true;
        }

        public bool Write(AppConfiguration config)
        {
            var copy = new TAppConfiguration();
            foreach (var field in typeof(TAppConfiguration).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(copy, field.GetValue(config));
            }
            foreach (var property in SettingProperties())
            {
                property.SetValue(copy, property.GetValue(config));
            }
            foreach (var property in EncryptedProperties())
            {
                property.SetValue(copy, Encrypt((string)property.GetValue(copy)));
            }
            using (var stream = File.Create(XmlConfigurationFile))
            {
                new XmlSerializer(typeof(TAppConfiguration)).Serialize(stream, copy);
            }
            return true;
        }

        private static PropertyInfo[] SettingProperties()
        {
            return typeof(TAppConfiguration).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .ToArray();
        }

        private PropertyInfo[] EncryptedProperties()
        {
            var names = (PropertiesToEncrypt ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => n.Trim());
            return SettingProperties().Where(p => p.PropertyType == typeof(string) && names.Contains(p.Name)).ToArray();
        }

        private byte[] Key()
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(EncryptionKey ?? string.Empty));
            }
        }

        private string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(value);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        private string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            var data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = Key();
                aes.IV = data.Take(16).ToArray();
                var plain = aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
