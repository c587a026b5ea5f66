using System;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// Contains information about an Blueprint SDK plug-in (which is also a COM-visible .NET type).
/// </summary>
public class SdkPlugInInfo
{
	/// <summary>
	/// Values are stored as given. Nothing is checked.
	/// </summary>
	public SdkPlugInInfo(Guid id, string displayName, object plugIn)
	{
		Id = id;
		DisplayName = displayName;
		PlugIn = plugIn;
	}

	/// <summary>
	/// The unique ID of the plug-in.
	/// </summary>
	public Guid Id { get; }

	/// <summary>
	/// A friendly name for the plug-in.
	/// </summary>
	public string DisplayName { get; }

	/// <summary>
	/// The actual plug-in object.
	/// </summary>
	public object PlugIn { get; }
}
