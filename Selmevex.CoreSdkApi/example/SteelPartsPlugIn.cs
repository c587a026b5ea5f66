using System;
using Selmevex.CoreSdkApi;
using Selmevex.CoreSdkApi.Entities;
using Selmevex.CoreSdkApi.Math;
using Selmevex.CoreSdkApi.Query;

namespace Selmevex.CoreSdkApi.ExamplePlugIn
{
    /// <summary>
    /// Example plug-in: finds the components whose Material is Steel, marks each with a Finish
    /// attribute, records their number in the workspace attribute "Steel Parts" and, when there are
    /// any, adds a square annotation at the origin.
    /// </summary>
    public class SteelPartsPlugIn : ISdkPlugIn
    {
        public string DisplayName => "Mark steel parts";

        public Guid Id => new Guid("6f1c9a52-3d0b-4c61-9a8e-5f2b7c4d1e90");

        public string Execute(ISdkApi api, ISdkProgressTracker progressTracker)
        {
            var steel = new SdkQueryToken(SdkQueryRelationship.Self, SdkEntityType.Component, "Material", false, SdkQueryOperator.Equals, "Steel");
            ISdkEntityHandle[] parts = api.Search(new SdkQueryExpression(new[] { new[] { steel } }));

            foreach (ISdkEntityHandle part in parts)
                api.SetEntityAttribute(part, "Finish", "Galvanized");
            api.SetWorkspaceAttribute("Steel Parts", parts.Length);
            if (parts.Length > 0)
                api.AddAnnotation(new SquareMarker(), new SdkVertex3D(0, 0, 0), new SdkVector3D(1, 0, 0), new SdkVector3D(0, 0, 1), 1f);
            return null;
        }

        private class SquareMarker : ISdkAnnotation
        {
            public string Name => "Steel parts marker";

            public ISdkAnnotationGeometry GetGeometry(ISdkTextRenderer textRenderer)
            {
                var square = new Sdk2DLineStrip(new[] { new SdkVertex2D(0, 0), new SdkVertex2D(1, 0), new SdkVertex2D(1, 1), new SdkVertex2D(0, 1), new SdkVertex2D(0, 0) });
                return new SdkAnnotationGeometry(new[] { new Sdk2DGeometryGroup(SdkColor4F.Black, new ISdk2DGeometryPrimitive[] { square }, 1) });
            }
        }
    }
}
