/*
 * Holds the inputs of a recipe run sent to the server. The constructor starts the run id as
 * Guid.Empty and every string as empty.
 */
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Client.CoreSOAClient
{
   /// <summary>
   /// Parameters to send to server.
   /// </summary>
   internal class RunRecipeServiceInputParameters
   {
      #region Constructors

      public RunRecipeServiceInputParameters()
      {
         RunId = Guid.Empty;
         RecipeName = string.Empty;
         RunMetaData = string.Empty;
         RunPriority = string.Empty;
         ContentId = string.Empty;
         ComponentId = string.Empty;
      }

      #endregion Constructors

      #region Properties

      public Guid RunId { get; set; }

      public string RecipeName { get; set; }

      public string RunMetaData { get; set; }

      public string RunPriority { get; set; }

      /// <summary>
      /// Not created in the constructor, so it stays null until a caller assigns the parsed
      /// updates.
      /// </summary>
      public List<RecipeUpdateSetting> RecipeUpdates { get; set; }

      public string ContentId { get; set; }

      public string ComponentId { get; set; }

      #endregion Properties
   }
}
