/*
 * Keeps a licence checked out and watched for a session. Each checkout call takes mLicenseMgrLock,
 * starts the background watchdog thread on first use, and works on the shared LicenseManager. The
 * watchdog takes the same lock when it polls, so checkout and polling do not overlap. The watchdog
 * wakes on shutdown, on licence events, or every four minutes to poll, and reports through
 * ILicenseEventHandler callbacks routed by InvokeCallBack. ShutDown signals the thread, waits for
 * it, then disposes the manager.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Selmevex.Core.Framework.Logging;
using Selmevex.Core.Framework.Logging.Documents;
using Selmevex.Core.License;

namespace Selmevex.Core.Framework.Licensing
{
    public class LicenseWatcher
    {
        private readonly ILicenseEventHandler mLicenseEventHandler;
		private Thread mLicensingThread;
        /// <summary>
        /// The array is indexed by the constants below. WaitAny reports the lowest signalled index,
        /// so shutdown at index 0 wins over licence events.
        /// </summary>
        private readonly EventWaitHandle[] mWaitHandles = new EventWaitHandle[TOTAL_HANDLES];

		private const int SHUTDOWN_INDEX = 0;
		private const int LICENSE_CHANGED_INDEX = 1;
		private const int SHUTDOWN_COMPLETE = 2;
		private const int LIC_MGR_GOT_LICENSE_INDEX = 3;
		private const int TOTAL_HANDLES = 4;
		private bool mCheckedStatus; //used to verify license is active at least once a session
		private readonly object mLicenseMgrLock = new object();
		private LicenseManager mLicenseManager = new LicenseManager(MachineLicenseInfo.Instance);
		private const int LICENSE_SLEEP_TIME_MILLISECONDS = ((1000 * 60) * 4); // every 4 minutes

		public LicenseWatcher(ILicenseEventHandler owner)
		{
			mLicenseEventHandler = owner;

			var licenseChangedEventName = MachineLicenseInfo.Instance.ProductFactory.LicenseChangedEventName;
			mWaitHandles[SHUTDOWN_INDEX] = new ManualResetEvent(false);
			// This is a named event, shared by every process that opens the same name, so a
			// licence change made elsewhere also wakes this watcher.
			mWaitHandles[LICENSE_CHANGED_INDEX] = new EventWaitHandle(false, EventResetMode.ManualReset, licenseChangedEventName);
			mWaitHandles[LIC_MGR_GOT_LICENSE_INDEX] = LicenseNamedEvent.LicMgrGotLicense;
			mWaitHandles[SHUTDOWN_COMPLETE] = new ManualResetEvent(true);
			// Clearing the feature bits makes AreBitsEnabled fail for any non-zero mask, outside
			// trial mode, until Bit is set again.
			MachineLicenseInfo.Instance.Bit = 0;
		}

		/// <summary>
		/// Checks out the licence of the Workstation itself (the base licence); false when none
		/// could be had. The watcher then keeps watching the licence as for an app licence.
		/// </summary>
		public bool TryCheckoutBaseWorkstationLicense()
		{
			lock (mLicenseMgrLock)
			{
				try
				{
					StartWatching();
					mLicenseManager.TryCheckoutBaseWorkstationLicense();
					return true;
				}
				catch (Exception ex)
				{
					LoggingDocument.Instance.Log(LoggingLevel.Info, "info", "TryCheckoutBaseWorkstationLicense exception " + ex.Message);
					return false;
				}
			}
		}

		public bool TryCheckoutAppLicense(bool vmTypeNeeded)
		{
			var retVal = false;
			lock (mLicenseMgrLock)
			{
				try
                {
					StartWatching();
					// A fresh manager replaces the old one, and the old one is disposed before the
					// checkout. A failed checkout still leaves the fresh manager in place.
					var mLicenseMgrBackup = mLicenseManager;
					mLicenseManager = new LicenseManager(MachineLicenseInfo.Instance);

					if (mLicenseMgrBackup != null)
						mLicenseMgrBackup.Dispose();

					mLicenseManager.TryCheckoutAppLicense(vmTypeNeeded);
					retVal = true;

					// Only the first successful app checkout of this instance hands the
					// deactivation callback to WcfServiceCallHelper.Check.
					if (!mCheckedStatus)
					{
						mCheckedStatus = true;
						WcfServiceCallHelper.Check(() => InvokeCallBack(() => mLicenseEventHandler.onLicenseDeactivated()), LicenseManager.A, LicenseManager.B, LicenseManager.E);
					}
			    }
			    catch (Exception ex)
			    {
				    LoggingDocument.Instance.Log(LoggingLevel.Info, "info", "TryCheckoutAppLicense exception "+ex.Message);
			    }
			}
			return retVal;
		}

        private void StartWatching()
        {
			if (mLicensingThread == null)
			{
				mLicensingThread = new Thread(() =>
				{
					LicenseWatchDog();
					mWaitHandles[SHUTDOWN_COMPLETE].Set();
				});
				mLicensingThread.Start();
				mWaitHandles[SHUTDOWN_COMPLETE].Reset();
			}
        }

		private void InvokeCallBack(Action act)
		{
			// A WinForms handler gets the call queued on its UI thread through BeginInvoke,
			// without waiting. Any other handler runs it on the calling thread, which for the
			// loop's callbacks is the watchdog thread.
			if (mLicenseEventHandler is Control cntrl)
				cntrl.BeginInvoke(new MethodInvoker(() => act.Invoke()));
            else
				act.Invoke();
		}

		private void LicenseWatchDog()
		{
			while (true)
			{
				// Returns an index into mWaitHandles, or WaitHandle.WaitTimeout after four minutes
				// with nothing signalled.
				var waitResult = WaitHandle.WaitAny(mWaitHandles, LICENSE_SLEEP_TIME_MILLISECONDS);

				if (waitResult == SHUTDOWN_INDEX)
				{
					Trace.WriteLine("Received event for shutting down");
					break;
				}

				if (waitResult == LIC_MGR_GOT_LICENSE_INDEX || waitResult == LICENSE_CHANGED_INDEX) //somebody else obtained a license.
				{
					Trace.WriteLine("License has been changed");
					// Both events are manual-reset, so without this reset WaitAny would return the
					// same index at once on every pass.
					mWaitHandles[waitResult].Reset();
					InvokeCallBack(() => mLicenseEventHandler.onLicenseChanged());
                }

                if (waitResult != WaitHandle.WaitTimeout) continue;

                try
                {
                    lock (mLicenseMgrLock)
                    {
						Trace.WriteLine("Polling for license status");
						// A null manager or a failed status check both lead to a fresh manager, a
						// new checkout and onLicenseRectified.
						if (!(mLicenseManager?.CheckLicenseStatus() ?? false))
						{
                            var priorLicenseManager = mLicenseManager;
							mLicenseManager = new LicenseManager(MachineLicenseInfo.Instance);
                            if (priorLicenseManager != null) priorLicenseManager.Dispose();
							mLicenseManager.TryCheckoutAppLicense(true);
							InvokeCallBack(() => mLicenseEventHandler.onLicenseRectified());
						}
                    }
                }
                catch (Exception ex)
                {
                    // Any poll failure, including a failed re-checkout, is reported through
                    // onLicenseError, and the loop keeps running.
                    var errorMessage = ex.Message;
					InvokeCallBack(() => mLicenseEventHandler.onLicenseError(errorMessage));
                }
			}

			// Clears the way for another thread to come through
			mLicensingThread = null;
		}

		public void ShutDown()
		{
			Trace.WriteLine("Attempting to stop thread");
			mWaitHandles[SHUTDOWN_INDEX].Set();
			// Waits at most ten seconds for the watchdog to finish, then disposes the manager
			// under the lock either way.
			mWaitHandles[SHUTDOWN_COMPLETE].WaitOne(10000);
			Trace.WriteLine("Stop complete");
			lock (mLicenseMgrLock)
			{
				mLicenseManager?.Dispose();
				mLicenseManager = null;
				mLicensingThread = null;
			}
		}
    }
}
