using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Formats;
using Selmevex.Core.Framework.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Selmevex.Core.Framework.Preferences
{
   /// <summary>
   /// The root settings interface for the SELMEVEX.Core ecosystem.
   /// These settings are all of the application settings that are
   /// currently being stored in the SELMEVEX.Core.Common.Preferences.DLL
   /// and app.config of each client.
   /// </summary>
   public interface ICoreApplicationSettings : INotifyPropertyChanged
   {
      /// <summary>
      /// Save the settings back to disk or database.
      /// </summary>
      void Save();

      /// <summary>
      /// Force the settings to be reloaded.
      /// </summary>
      void Reload();

      /// <summary>
      /// Reset the settings to the default object values.
      /// </summary>
      void Reset();
      /// <summary>
      /// AcceptVisitor lets a visitor walk the settings for one format within an owning action.
      /// </summary>
      IEnumerable<AttributeUsage> GetAttributeUsages();
      void AcceptVisitor(ActionInfo owningActionInfo, FormatId formatId, IRecipeVisitor visitor);
   }
}
