using System;

namespace Selmevex.Core.Framework.DynamicObjectModel
{
	/// <summary>
	/// Unwanted=Attribute should not be marked online - it has not importance in drawings.
	/// Required=Attribute may optionally be marked as Offline.  It will be used regardless of whether it is online or offline by this template.
	/// Optional=Attribute may optionally be marked as Offline.  It will be used only if it is Offline otherwise skipped by this template. You
	/// must decide at design time whether to look for your attribute or assume offline when you retrieve it.
	/// </summary>
	public enum AttributeOfflineRequirement
	{
		//! The attribute should not ever be marked as offline.
		Unwanted, 
		//! The attribute should be treated as always required, so handle retrieval appropriately whether it is online or offline.
		Required, 
		//! You must handle retrieval knowing that the attribute may or may not be available, and code appropriately.
		Optional
	}
}
