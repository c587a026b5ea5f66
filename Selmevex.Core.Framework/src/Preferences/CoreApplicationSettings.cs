using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Utility;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;

namespace Selmevex.Core.Framework.Preferences {
    /// <summary>
    /// Global switch that decides whether newly created settings are persisted or only kept in memory.
    /// </summary>
    public sealed class CoreApplicationSettingsPersistenceSettingSingleton {
        /// <summary>
        /// Persistence is on unless a caller turns it off before settings objects are built.
        /// </summary>
        private CoreApplicationSettingsPersistenceSettingSingleton() {
            IsPersistenceEnabled = true;
        }

        public bool IsPersistenceEnabled { get; set; }

        /// <summary>
        /// Only settings created after IsPersistenceEnabled changes pick up the new value; existing
        /// instances keep the mode they read at construction.
        /// </summary>
        public static CoreApplicationSettingsPersistenceSettingSingleton Instance { get; } = new CoreApplicationSettingsPersistenceSettingSingleton();
    }

    /// <summary>
    /// Base class for application settings that supports in-memory only values, upgrading
    /// settings from a previous version and encrypted values.
    /// </summary>
    public abstract class CoreApplicationSettings : ApplicationSettingsBase, ICoreApplicationSettings, INotifyPropertyChanged {
        private const string PassPhrase = "PLACEHOLDER_PASSPHRASE"; // can be any string
        private const string PassPhrase2 = "\u0002??*\u0017?kkH?|??C?r1??2?\u0014?`"; // can be any string
        private const string SaltValue = "PLACEHOLDER_SALT_VALUE"; // can be any string
        private const int PasswordIterations = 2; // can be any number
        private const string InitVector = "PLACEHOLDER_IV16"; // must be 16 bytes
        private const string InitVector2 = ",`? [???"; // must be 16 bytes
        private const int KeySize = 256; // can be 192 or 128

        public const string EmptyStringEncrypted = "z41bMv0FeN5pC/werllZkg==";

        private bool upgrading;
        private Dictionary<string, object> memoryOnlyValues;
        private readonly object sync = new object();
        private readonly int version = 2;
        private readonly string delim = ".";

        /// <summary>
        /// Initializes a new instance of the <see cref="CoreApplicationSettings"/> class.
        /// </summary>
        protected CoreApplicationSettings() {
            // Captured once per instance, so changing the singleton later does not switch a live
            // settings object between memory and storage.
            IsPersistenceEnabled = CoreApplicationSettingsPersistenceSettingSingleton.Instance.IsPersistenceEnabled;
            // The upgrade check runs each time settings are loaded, not at construction.
            SettingsLoaded += CoreApplicationSettings_SettingsLoaded;
        }

        /// <summary>
        /// Flag if preferences are saved from the system or kept in memory and not saved.
        /// The only way to disable this is with the <see cref="CoreApplicationSettingsPersistenceSettingSingleton"/>
        /// </summary>
        private bool IsPersistenceEnabled {
            // The mode is encoded in the dictionary itself: null means persisted, non-null means
            // memory-only.
            get => memoryOnlyValues == null;
            // Turning persistence off starts with an empty dictionary, which drops any memory-only
            // values set earlier.
            set => memoryOnlyValues = value ? null : new Dictionary<string, object>();
        }

        public override object this[string propertyName] {
            get {
                if (IsPersistenceEnabled) {
                    return base[propertyName];
                }

                if (memoryOnlyValues.TryGetValue(propertyName, out object value)) {
                    return value;
                }

                // First throws if no public property has this name, and a property without
                // DefaultSettingValueAttribute makes the next line throw on null.
                var propertyInfo = GetType().GetProperties().First(p => p.Name == propertyName);
                var defaultSettingValueAttribute = GetAttributeValue<DefaultSettingValueAttribute>(propertyInfo);
                // The default is rebuilt on every read until a value is set, so reference-type
                // defaults come back as a new object each time.
                value = ConvertValueFromString(defaultSettingValueAttribute.Value, propertyInfo.PropertyType);

                return value;
            }

            set {
                if (IsPersistenceEnabled) {
                    base[propertyName] = value;
                }
                else {
                    // Memory-only writes never reach base storage, so Save has nothing from them
                    // to store.
                    memoryOnlyValues[propertyName] = value;
                }
            }
        }

        /// <summary>
        /// Static helper method to convert string value to a given type using the Type's <see cref="TypeConverter"/>.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="propertyType"></param>
        /// <returns></returns>
        public static object ConvertValueFromString(string value, Type propertyType) {
            // Enums are parsed by member name with Enum.Parse, which throws on text that names no
            // member.
            if (propertyType.IsSubclassOf(typeof(Enum))) {
                return Enum.Parse(propertyType, value);
            }

            // Types that read themselves from XML are built with their parameterless constructor
            // and fill themselves from the text.
            if (propertyType.GetInterface(typeof(IXmlSerializable).FullName) != null) {
                var preferenceValue = (IXmlSerializable)Activator.CreateInstance(propertyType);
                // An empty string leaves the newly created instance at its constructor defaults.
                if (value != "") {
                    using (var stringReader = new StringReader(value)) {
                        // XmlResolver is null so the stored text cannot pull in external entities
                        // or DTDs.
                        using (var xmlTextReader = new XmlTextReader(stringReader) { XmlResolver = null }) {
                            preferenceValue.ReadXml(xmlTextReader);
                        }
                    }
                }
                return preferenceValue;
            }

            // Invariant culture keeps numbers and dates readable no matter which culture wrote
            // them, e.g. "1.5" stays 1.5.
            return TypeDescriptor.GetConverter(propertyType).ConvertFrom(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Static helper method to convert a value to a string using the Type's <see cref="TypeConverter"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ConvertValueToString<T>(T value) {
            // Null in gives null out, not an empty string.
            if (value == null) {
                return null;
            }

            // Uses the static type T, not the runtime type of value, so passing a derived value as
            // its base type picks the base converter.
            var propertyType = typeof(T);
            if (propertyType.IsSubclassOf(typeof(Enum))) {
                return value.ToString();
            }

            return TypeDescriptor.GetConverter(propertyType)
                .ConvertToString(null, CultureInfo.InvariantCulture, value);
        }

        /// <summary>
        /// Helper function to retrieve an attribute on a type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="attributeProvider"></param>
        /// <returns></returns>
        public static T GetAttributeValue<T>(ICustomAttributeProvider attributeProvider) {
            // The true argument includes attributes inherited from base members.
            var attributes = attributeProvider.GetCustomAttributes(typeof(T), true);

            // More than one match is treated as an error, not resolved by picking one.
            if (attributes.Length > 1) {
                throw new ApplicationException("There should not be more than one of each attribute per preference.");
            }

            // No match returns default(T), which is null for attribute types.
            return attributes.Length == 1
                ? (T)attributes[0]
                : default(T);
        }

        [Category("System")]
        [DisplayName("Upgrade Required")]
        [Description("This is a flag to track whether we need to copy the preference settings from the previous version after installing a new version.")]
        [DefaultSettingValue("true")]
        [UserScopedSetting]
        [Browsable(false)]
        public bool UpgradeRequired {
            get => (bool)this[nameof(UpgradeRequired)];
            set => this[nameof(UpgradeRequired)] = value;
        }

        private void CoreApplicationSettings_SettingsLoaded(object sender, SettingsLoadedEventArgs e) {
            // Upgrade and Save can raise SettingsLoaded again while this handler is running; this
            // flag keeps it from starting over.
            if (upgrading) {
                return;
            }

            // Double-checked under the lock so concurrent loads run Upgrade only once.
            lock (sync) {
                if (!upgrading && UpgradeRequired) {
                    upgrading = true;
                    Upgrade();
                    // The flag is cleared and saved right after the copy so the next start does
                    // not upgrade again.
                    UpgradeRequired = false;
                    Save();
                    upgrading = false;
                }
            }
        }

        #region Preference Encryption

        /// <summary>
        /// Encrypt a value using a version number
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        protected string Encrypt(string plainText) {
            // The output is the Preamble followed by Base64 text, which lets Decrypt tell this
            // format apart from the legacy one.
            using var memoryStream = new MemoryStream();
            var tdsp = new TripleDESCryptoServiceProvider();
            byte[] encrypted;
            using (var encryptStream = new CryptoStream(memoryStream, tdsp.CreateEncryptor(Encoding.ASCII.GetBytes(PassPhrase2), Encoding.ASCII.GetBytes(InitVector2)), CryptoStreamMode.Write)) {
                using (var sWriter = new StreamWriter(encryptStream)) {
                    // WriteLine adds a line break, and Decrypt reads back one line, so plain text
                    // that contains a line break comes back cut at the first break.
                    sWriter.WriteLine(plainText);
                }
            }

            // ToArray is called only after the CryptoStream is disposed, because disposing it
            // writes the final padded block.
            encrypted = memoryStream.ToArray();
            return Preamble + Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// With delim "." and version 2 this is ". 2 .".
        /// </summary>
        private string Preamble => delim + delim + " " + version + " " + delim + delim;

        /// <summary>
        /// Decrypt a cipher text with or without a version marker
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        protected string Decrypt(string cipherText) {
            // Text without the current version marker is taken as legacy ciphertext.
            if (cipherText.StartsWith(Preamble)) {
                cipherText = cipherText.Substring(Preamble.Length);

                using var memoryStream = new MemoryStream(Convert.FromBase64String(cipherText));
                var tdsp = new TripleDESCryptoServiceProvider();
                using var decryptStream = new CryptoStream(memoryStream, tdsp.CreateDecryptor(Encoding.ASCII.GetBytes(PassPhrase2), Encoding.ASCII.GetBytes(InitVector2)), CryptoStreamMode.Read);
                using var sReader = new StreamReader(decryptStream);
                return sReader.ReadLine();
            }

            // Legacy text must be valid Base64, or FromBase64String throws.
            return LegacyDecrypt(cipherText);
        }

        /// <summary>
        /// Decrypt the given cipher text using the legacy method.
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        private string LegacyDecrypt(string cipherText) {
            // The legacy key derivation and IV must stay exactly as they are, or values stored in
            // the legacy format can no longer be read.
            var password = new Rfc2898DeriveBytes(PassPhrase, Encoding.ASCII.GetBytes(SaltValue), PasswordIterations);
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC };
            var decryptor = symmetricKey.CreateDecryptor(password.GetBytes(32), Encoding.ASCII.GetBytes(InitVector));
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            var memoryStream = new MemoryStream(cipherTextBytes);
            var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            // Ciphertext is never shorter than its plain text, so a buffer of the ciphertext
            // length is large enough.
            var plainTextBytes = new byte[cipherTextBytes.Length];
            // A single Read call is used, and the returned count marks how much of the buffer
            // holds decrypted bytes.
            var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
            memoryStream.Close();
            cryptoStream.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
        #endregion

        /// <summary>
        /// Returns the commands that can be performed on this property.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<AttributeUsage> GetAttributeUsages() {
            // The base class offers no commands; derived settings override this.
            return new AttributeUsage[] { };
        }

        /// <summary>
        /// Accept a visitor so derived classes can recursively call on nested properties
        /// in a property with dependencies.
        /// </summary>
        /// <param name="owningActionInfo">Action that this preference is attached to.</param>
        /// <param name="formatId">Format for reading this preference.</param>
        /// <param name="visitor">Visitor that will modify recipe XML document.</param>
        public virtual void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor) {}

        /// <summary>
        /// Changes at runtime whether a preference property is browsable.
        /// </summary>
        /// <param name="propertyName">This is the name of the browsable preference</param>
        /// <param name="isBrowsable">Flag if the property is browsable or not.</param>
        protected void ChangeBrowsableState(string propertyName, bool isBrowsable) {
            // Looks the property up by name on the runtime type, so it also covers properties
            // declared on derived classes.
            var twp = TypeDescriptor.GetProperties(GetType())[propertyName];
            if (twp != null) {
                if (twp.Attributes[typeof(BrowsableAttribute)] is BrowsableAttribute ba) {
                    // Changes the private field of the BrowsableAttribute instance, so the change
                    // affects every reader of that cached attribute, not just this instance.
                    var fi = ba.GetType().GetField("browsable", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (fi != null) {
                        fi.SetValue(ba, isBrowsable);
                    } else {
                        // The private field of BrowsableAttribute was not found in this .NET framework version
                        Console.WriteLine("Cannot change preference browsable state because the .NET framework has changed since this code was written.");
                    }
                } else {
                    // The property has no Browsable attribute
                    Console.WriteLine("Cannot change preference browsable state because the browseable attribute cannot be found on the property.");
                }
            } else {
                // No property with the given name exists on this type
                Console.WriteLine("Cannot change preference browsable state because the preference property cannot be found.");
            }
        }

        #region ICoreApplicationPreferences Implemementation
        void ICoreApplicationSettings.Reload() {
            Reload();
        }

        void ICoreApplicationSettings.Reset() {
            Reset();
        }
        #endregion
    }

    /// <summary>
    /// Converts enumerated values to and from the text of their Description attribute.
    /// </summary>
    public class EnumDescriptionConverter : EnumConverter {
        private readonly Type enumType;

        public EnumDescriptionConverter(Type type)
            : base(type) {
            enumType = type;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType) {
            return destType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
            Type destType) {
            // Enum.GetName returns null for a value that names no member, and GetField then
            // throws.
            var fi = enumType.GetField(Enum.GetName(enumType, value));
            var da = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            // Members without a Description are written by name.
            return da == null ? value.ToString() : da.Description;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType) {
            return srcType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            // Description text takes priority; only if no Description matches does the text get
            // parsed as a member name.
            foreach (var fi in enumType.GetFields()) {
                var da = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));
                if (da != null) {
                    if ((string)value == da.Description) {
                        return Enum.Parse(enumType, fi.Name);
                    }
                }
            }

            return Enum.Parse(enumType, (string)value);
        }
    }
}
