using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Selmevex.Core.Client.CoreSOAClient
{
   [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
   internal sealed class Settings1 : ApplicationSettingsBase
   {
      #region Constant Members

      private static Settings1 defaultInstance = (Settings1)(object)SettingsBase.Synchronized(new Settings1());

      #endregion Constant Members

      #region Static Properties

      public static Settings1 Default => defaultInstance;

      #endregion Static Properties

      #region Properties

      [ApplicationScopedSetting]
      [DebuggerNonUserCode]
      [DefaultSettingValue("server01.example")]
      public string ServerName => (string)this["ServerName"];

      [ApplicationScopedSetting]
      [DebuggerNonUserCode]
      [DefaultSettingValue("http")]
      public string Protocol => (string)this["Protocol"];

      [ApplicationScopedSetting]
      [DebuggerNonUserCode]
      [DefaultSettingValue("")]
      public string X509IssuerName => (string)this["X509IssuerName"];

      [ApplicationScopedSetting]
      [DebuggerNonUserCode]
      [DefaultSettingValue("False")]
      public bool UseX509ClientCertificate => (bool)this["UseX509ClientCertificate"];

      #endregion Properties
   }
}
