/*
 * Holds one object so XmlSerializer can read a typed Value element.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Selmevex.Core.Framework.Preferences.Documents {
    [Serializable]
    public class PreferenceValue {
        public object Value { get; set; }
    }
}
