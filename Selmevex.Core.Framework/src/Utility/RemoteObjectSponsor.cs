/*
 * Renews a remoting lease, each time it is asked, by that lease's own initial lease time.
 */
using System;
using System.Runtime.Remoting.Lifetime;

namespace Selmevex.Core.Framework.Utility;

[Serializable]
public class RemoteObjectSponsor : ISponsor
{
	#region ISponsor Members

	public TimeSpan Renewal(ILease inLease)
	{
		return inLease.InitialLeaseTime;
	}

	#endregion
}
