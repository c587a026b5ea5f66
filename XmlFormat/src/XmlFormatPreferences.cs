/*
 * Preferences type for XML imports; it adds no settings beyond the CoreApplicationSettings base.
 */
using System.ComponentModel;
using Selmevex.Core.Framework;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Preferences;

namespace Selmevex.Core.Component.Cad.Implementation.Formats
{
    public class XmlFormatPreferences : CoreApplicationSettings
    {
    }
}
