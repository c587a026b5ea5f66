using System;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// A class to encapsulate widget information of an IDynamicAttributeType instance.
	/// </summary>
	public class UiWidgetInfo
	{
		/// <summary>
		/// Exactly one of the two properties is set by each constructor. The other stays at its
		/// default, null or the default enum value.
		/// </summary>
		public UiWidgetInfo(Type customWidgetType)
		{
			this.CustomWidgetType = customWidgetType;
		}

		public UiWidgetInfo(CommonUiWidget widget)
		{
			this.CommonWidget = widget;
		}

		public CommonUiWidget CommonWidget{ get; }

		public Type CustomWidgetType{ get; }
	}
}
