using System;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Framework.Documents
{
    /// <summary>
    /// Container of known data connector ids as <see cref="AttributeDataConnectorId"/>'s..
    /// </summary>
    /// <remarks>
    /// Most attributes do not require this, but it is easier to manage the few it is needed on here.
    /// </remarks>
    /// <seealso cref="DataBinding.DataConnectorId"/>
    public static class KnownDataConnectorIds
    {
        /// <summary>
        /// The standard <see cref="AttributeDataConnectorId"/> used for Pro files.
        /// </summary>
        /// <remarks>
        /// This is the data connector id used by most bindings in a Pro file.
        /// </remarks>
        public static readonly AttributeDataConnectorId Standard =
            new AttributeDataConnectorId(new Guid("3EA54A23-D783-423d-84D5-E86348D57BC7"), "StandardDataConnector");

        /// <summary>
        /// The standard <see cref="AttributeDataConnectorId"/> used for Selmevex Router files.
        /// </summary>
        public static readonly AttributeDataConnectorId Excel =
             new AttributeDataConnectorId(new Guid("799ED783-1114-48fa-8B69-880C257F577F"), "ExcelDataConnector");

        /// <summary>
        /// The standard <see cref="AttributeDataConnectorId"/> used for csv files.
        /// </summary>
        public static readonly AttributeDataConnectorId Csv =
             new AttributeDataConnectorId(new Guid("5CFE0277-B8E1-4445-9BDD-FFF4E85ECA56"), "CsvDataConnector");

        /// <summary>
        /// The <see cref="AttributeDataConnector"/> id used for binding attribute whose values come from the TestDataConnector
        /// </summary>
        public static readonly AttributeDataConnectorId Test =
            new AttributeDataConnectorId(new Guid("D6797832-1607-44fc-BD32-F70D68B30E72"), "TestDataConnector");

        /// <summary>
        /// The <see cref="AttributeDataConnector"/> id used for binding attribute whose values come from the SQL Server DataConnector.
        /// </summary>
        public static readonly AttributeDataConnectorId SqlServer =
            new AttributeDataConnectorId(new Guid("ED8939AF-E1F5-4554-9581-B952B9638126"), "SqlServerDataConnector");

        /// <summary>
        /// The <see cref="AttributeDataConnector"/> id used for binding attribute whose values come from ImportedDataConnector.
        /// </summary>
        /// <remarks>
        /// The ImportedDataConnector allows you to associate entities with the command set history.
        /// When an entity in the request result has a matching attribute value in the imported attribute,
        /// all occurrences and instances of that entity in the Core model will have their attributes updated
        /// when the integrated dynamic object is executed.
        /// </remarks>
        public static readonly AttributeDataConnectorId Imported =
            new AttributeDataConnectorId(new Guid("2800003B-ED30-4ef5-BE33-1B77340BEB9C"), "ImportedDataConnector");

        /// <summary>
        /// The <see cref="AttributeDataConnector"/> id used for binding attribute whose values come from the ProcessPlanningExpressConnector
        /// </summary>
        public static readonly AttributeDataConnectorId ProcessPlanningExpress =
            new AttributeDataConnectorId(new Guid("4B1AF18D-DD25-4b6b-83EC-EF1CDD302A54"), "ProcessPlanningExpressConnector");

        /// <summary>
        /// The <see cref="AttributeDataConnector"/> id used for binding attribute whose values come from the ProcessPlanningConnector
        /// </summary>
        public static readonly AttributeDataConnectorId ProcessPlanning =
            new AttributeDataConnectorId(new Guid("6C03D13F-B270-4ecc-9FF8-F4B4962B6021"), "ProcessPlanningConnector");

        /// <summary>
        /// Identifies the external XML connector. Like the others, the GUID is the stable key and
        /// the string is its readable name.
        /// </summary>
        public static readonly AttributeDataConnectorId ExternalXml =
            new AttributeDataConnectorId(new Guid("CB2DCA60-0867-4DC0-B41D-6B4DB50174D7"), "ExternalXmlConnector");

    }
}
