using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Management;

namespace Selmevex.Core.Framework.Utility;

/// <summary>
/// Starts, finds and ends processes, including starting a program in the interactive console user's
/// session from a process running outside it.
/// </summary>
public static class ProcessUtility
{
	[DllImport("Kernel32.dll", SetLastError = true)]
	public extern static bool CloseHandle(IntPtr handle);

	[DllImport("userenv.dll", SetLastError = true, CharSet = CharSet.Auto)]
	static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

	[DllImport("userenv.dll", SetLastError = true)]
	[return: MarshalAsAttribute(UnmanagedType.Bool)]
	static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

	[DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
	static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine, ref SecurityAttributes lpProcessAttributes, ref SecurityAttributes lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref StartupInfo lpStartupInfo, out ProcessInformation lpProcessInformation);

	[DllImport("wtsapi32.dll", SetLastError = true)]
	static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

	[DllImport("kernel32.dll", SetLastError = true)]
	static extern uint WTSGetActiveConsoleSessionId();

	/// <summary>
	/// Returns true if an interactive user is logged into the machine and running an exe is supported
	/// </summary>
	public static bool IsInteractiveUserLoggedIn()
	{
		uint interactiveLoggedInUserSessionId = WTSGetActiveConsoleSessionId();
		// 0xFFFFFFFF is what WTSGetActiveConsoleSessionId returns when no session is attached to
		// the console.
		if (interactiveLoggedInUserSessionId == 0xFFFFFFFF)
			return false;

		// Try to get the logged in user token
		IntPtr userToken;
		bool tokenFound = WTSQueryUserToken(interactiveLoggedInUserSessionId, out userToken);
		// The token is closed at once because only its presence matters here.
		if (userToken != IntPtr.Zero)
			CloseHandle(userToken);
		return tokenFound;
	}

	public struct ProcessInformation
	{
		public IntPtr hProcess;
		public IntPtr hThread;
		public int processId;
		public int threadId;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct StartupInfo
	{
		public int cb;
		public String reserved;
		public String desktop;
		public String title;
		public int x;
		public int y;
		public int xSize;
		public int ySize;
		public int xCountChars;
		public int yCountChars;
		public int fillAttribute;
		public int flags;
		public UInt16 showWindow;
		public UInt16 reserved2;
		public byte reserved3;
		public IntPtr stdInput;
		public IntPtr stdOutput;
		public IntPtr stdError;
	}

	public struct SecurityAttributes
	{
		public int nLength;
		public IntPtr lpSecurityDescriptor;
		public int bInheritHandle;
	}

	/// <summary>
	/// Creates a child process in the users interactive session, running as the user from the interactive session.
	/// </summary>
	/// <param name="exePath">Path to the EXE to run</param>
	/// <param name="processArgs">Arguments fot the EXE</param>
	/// <returns>The ID of the process if created successfully. If an error occurs, an exception is thrown.</returns>
	public static int CreateProcessUsingInteractiveUserLogin(string exePath, string processArgs)
	{
		IntPtr hToken = IntPtr.Zero;
		IntPtr hEnvBlock = IntPtr.Zero;
		ProcessInformation pi = new ProcessInformation();

		try
		{
			var si = new StartupInfo();
			si.showWindow = 0;
			// Flag 0x1 makes showWindow take effect, and showWindow 0 starts the window hidden.
			si.flags = 0x00000001;
			// cb must hold the struct size before the call, so it is set after the other fields.
			si.cb = Marshal.SizeOf(si);

			// The active console session can change on remote login and logout events or lock and unlock events, therefore this method should only be called after a session change occurs.
			uint iLoggedInUserSessionId = WTSGetActiveConsoleSessionId();
			if (iLoggedInUserSessionId == 0xFFFFFFFF)
				throw new ApplicationException("Could not get active console session id. An interactive user is not logged in at console.");

			// Try to get the logged in user token
			if (!WTSQueryUserToken(iLoggedInUserSessionId, out hToken))
				throw new ApplicationException("Could not get the user token for the logged in interactive user. Error code = " + Marshal.GetLastWin32Error().ToString() + " An interactive user is not logged in at console.");

			var pSec = new SecurityAttributes();
			var tSec = new SecurityAttributes();

			// Create environment block for target user
			if (!CreateEnvironmentBlock(out hEnvBlock, hToken, true))
				throw new ApplicationException("Could not create environment block. Error code = " + Marshal.GetLastWin32Error().ToString());

			// Use the current directory for the child process
			string currentDirectory = Directory.GetCurrentDirectory();

			// The creaion works if the process is lauched in the logged in user's session. Not the -1 session that this service is running in.
			string commandLine = string.IsNullOrEmpty(processArgs) ? processArgs : "\"" + exePath + "\" " + processArgs;
			if (!CreateProcessAsUser(hToken, exePath, commandLine, ref pSec, ref tSec, false,
				NORMAL_PRIORITY_CLASS | CREATE_UNICODE_ENVIRONMENT | CREATE_NO_WINDOW, hEnvBlock, currentDirectory, ref si, out pi))
				throw new ApplicationException("Could not start process. Error code = " + Marshal.GetLastWin32Error().ToString());

			// The ID stays valid after the finally block closes the process and thread handles.
			// Closing them does not end the child.
			return pi.processId;
		}
		finally
		{
			if (pi.hProcess != IntPtr.Zero)
				CloseHandle(pi.hProcess);

			if (pi.hThread != IntPtr.Zero)
				CloseHandle(pi.hThread);

			if (hToken != IntPtr.Zero)
				CloseHandle(hToken);

			// The environment block is released with DestroyEnvironmentBlock, not CloseHandle,
			// because CreateEnvironmentBlock allocated it.
			if (hEnvBlock != IntPtr.Zero)
				DestroyEnvironmentBlock(hEnvBlock);
		}
	}

	/// <summary>
	/// Waits for any processes satisfying the specified filter function to end, then returns. 
	/// </summary>
	/// <returns>true if all matching processes have exited, false if the timeout was reached without all matching processes exiting</returns>
	public static bool WaitForProcessesToExit(Func<Process, bool> filterFunction, int timeoutMilliseconds)
	{
		bool returnValue = true;

		// Wait for any matching processes running to exit
		TimeSpan timeout = new TimeSpan(0, 0, 0, 0, timeoutMilliseconds);
		// Counts wall-clock time from here; the process list is polled every 100 ms until nothing
		// matches or the timeout passes.
		DateTime timeElapsed = DateTime.Now;
		while (GetProcesses(filterFunction).Any())
		{
			// Exit if timeout reached
			if (DateTime.Now - timeElapsed > timeout)
			{
				returnValue = false;
				break;
			}

			Thread.Sleep(100);
		}

		return returnValue;
	}

	public static IEnumerable<Process> GetProcesses(Func<Process, bool> filterFunction)
	{
		// A filter that throws counts as no match. Reading some properties of exited or protected
		// processes can throw.
		return Process.GetProcesses().Where(p =>
		{
			try
			{
				return filterFunction(p);
			}
			catch
			{
				return false;
			}
		});
	}

	/// <summary>
	/// Walks the parent/child tree through WMI, depth first, adding every descendant to the given
	/// list. Any WMI failure just ends the walk with what was found so far.
	/// </summary>
	private static List<uint> GetChildProcesses(uint parentPid, List<uint> childProcessIds)
	{
		try
		{
			string query = string.Format("select ProcessId from Win32_Process where ParentProcessId ='{0}'", parentPid);
			var scope = new ManagementScope(@"root\cimv2") { Options = { Impersonation = ImpersonationLevel.Impersonate } };
			scope.Connect();

			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			{
				foreach (ManagementObject queryObj in searcher.Get())
				{
					uint childPid = ((uint)queryObj["ProcessId"]);
					childProcessIds.Add(childPid);
					queryObj.Dispose();

					// Get any child processes of this process and recursively query for its children.
					GetChildProcesses(childPid, childProcessIds);
				}
			}
		}
		catch (Exception) { }

		return childProcessIds;
	}

	public static void KillProcesses(IEnumerable<Process> processes)
	{
		foreach (var process in processes)
		{
			try
			{
				// The ID is read before Kill, while the process object is still usable, so the
				// children can be found afterwards.
				int killedPid = process.Id;
				process.Kill();
				process.WaitForExit();

				// Children are looked up by ParentProcessId after the parent has exited. Any
				// exception skips the rest of that process only.
				KillChildProcessesIfRunning((uint)killedPid);
			}
			catch
			{
			}
		}
	}

	public static void KillChildProcessesIfRunning(uint parentPid)
	{
		List<uint> childProcessIds = new List<uint>();
		foreach (uint childProcessId in GetChildProcesses(parentPid, childProcessIds))
		{
			// Check that child process is actually still running before trying to kill it. If it is gone, then it will throw an exception when you find it.
			bool runningChildProcessFound = Process.GetProcesses().Any(p => p.Id == childProcessId);
			if (runningChildProcessFound)
				try
				{
					// The process can still exit between the check and this call, so the catch
					// below is still needed.
					Process childProcess = Process.GetProcessById((int)childProcessId);
					childProcess.Kill();
					childProcess.WaitForExit();
				}
				catch (Exception) { }
		}
	}

	public static bool IsAutodeskInventorProcess(Process p)
	{
		// Determine if the process is Inventor.exe or InventorOEM.exe trying to compare with case insensitive
		var invLocalProcessName = p.ProcessName.ToLowerInvariant();
		// Matches both names without regard to case.
		return invLocalProcessName == "inventor" || invLocalProcessName == "inventoroem";
	}

	const uint CREATE_NO_WINDOW = 0x08000000;
	const uint NORMAL_PRIORITY_CLASS = 0x00000020;
	const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
}
