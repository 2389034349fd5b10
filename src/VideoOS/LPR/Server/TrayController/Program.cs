using System;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.ServiceProcess;
using VideoOS.LPR.Common;
using VideoOS.LPR.Server.TrayController.Resources;

namespace VideoOS.LPR.Server.TrayController
{
	/// <summary>
	/// Main class for the tray controller.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Only one instances of the class should be created in the application livecycle.")]
	class Program
	{
		#region Fields

		#region Constants

		/// <summary>
		/// The Global\ prefix makes the named event visible across sessions, so "-quit" from
		/// another session reaches the running copy.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate", Justification = "static and const can not be combined.")]
		static readonly string WaitHandleName = @"Global\VideoOS.LPR.Server.TrayController";

		#endregion

		static EventWaitHandle waitHandle = null;

		private TrayController _trayController;		// The controller taking care of the TrayIcon

		// The timer, updating the state (started, stoped, starting, ...), of the service
		private System.Windows.Forms.Timer _updateStateTimer;

		// The controller object for the LPR-service
		private ServiceController _lprServiceController = null;

		// The manager for command clients
		private CommandClientManager _commandClientManager;

		// The UI thread, where Exit runs when "-quit" sets the event
		private readonly SynchronizationContext _uiContext = new WindowsFormsSynchronizationContext();

		#endregion

		/// <summary>.
		/// The main method of the application.
		/// </summary>
		/// <param name="args">Supports the arguments "-quit", "-startservice" and "-stopservice".</param>
		[STAThread]
		static void Main(string[] args)
		{
			// Only the first argument is examined. Unrecognised arguments fall through to a normal
			// start.
			if (args.Length > 0)
			{
				if (string.Compare(args[0], "-quit", StringComparison.OrdinalIgnoreCase) == 0)
				{
					try
					{
						bool createdNew;
						EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, WaitHandleName, out createdNew);
						// If this call created the event, no copy was running. Nothing is
						// signalled then.
						if (!createdNew)
						{
							// Signal the waiting tray controller that it must close its UI
							waitHandle.Set();
						}
					}
					catch (Exception) // Taking the defensive approach here.
					{
						// Do nothing since instance of tray controller does not exist
					}
					return;
				}
				else if (string.Compare(args[0], "-startservice", StringComparison.OrdinalIgnoreCase) == 0)
				{
					try
					{
						ServiceController serviceController = new ServiceController(GetServiceName());
						// Returns without waiting for the service to change state. Failures, such
						// as missing rights, are ignored.
						serviceController.Start();
					}
					catch (Exception) // Taking the defensive approach here.
					{
						// No action taken
					}
					return;
				}
				else if (string.Compare(args[0], "-stopservice", StringComparison.OrdinalIgnoreCase) == 0)
				{
					try
					{
						ServiceController serviceController = new ServiceController(GetServiceName());
						serviceController.Stop();
					}
					catch (Exception) // Taking the defensive approach here.
					{
						// No action taken
					}
					return;
				}
			}

			// Any other process with the same name blocks start-up. The named event check below
			// also rejects a start when another process already holds the event.
			Process trayProcess = FindTrayProcess();
			if (trayProcess != null)
			{
				MessageBox.Show(Strings.MsgOnlyOneInstanceAllowed, Strings.MsgOnlyOneInstanceAllowedCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			bool createdNewWaitHandle;
			// Kept in a static field so the event lives as long as the process and WaitQuit can
			// wait on it.
			waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset, WaitHandleName, out createdNewWaitHandle);
			if (!createdNewWaitHandle)
			{
				MessageBox.Show(Strings.MsgOnlyOneInstanceAllowed, Strings.MsgOnlyOneInstanceAllowedCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}

			Program program = new Program();

			Application.EnableVisualStyles();
			// No main form is passed, so the loop ends only through Application.Exit in Exit.
			Application.Run();

			if (program != null)
			{
				program = null;
			}
		}

		/// <summary>
		/// Find the tray process, if it is running.
		/// </summary>
		/// <returns>Process instance of the tray process, is it exists.</returns>
		public static Process FindTrayProcess()
		{
			Process currentProcess = Process.GetCurrentProcess();
			Process[] trayProcesses = Process.GetProcessesByName(currentProcess.ProcessName);
			foreach (Process process in trayProcesses)
			{
				if (process.Id != currentProcess.Id && process.ProcessName == currentProcess.ProcessName)
				{
					return process;
				}
			}
			return null;
		}

		/// <summary>
		/// Blocks until "-quit" sets the event. Exit then runs on the UI thread, once the
		/// constructor has finished and the message loop runs.
		/// </summary>
		public static void WaitQuit(object data)
		{
			Program program = (Program)data;
			waitHandle.WaitOne();
			program._uiContext.Post(state => program.Exit(), null);
		}

		/// <summary>
		/// Constructor of main application
		/// </summary>
		public Program()
		{
			// The event is manual-reset, so WaitOne returns even when the signal arrived before
			// the wait began.
			Thread thread = new Thread(new ParameterizedThreadStart(WaitQuit));
			thread.IsBackground = true;
			thread.Start(this);

			_commandClientManager = new CommandClientManager();
			_trayController = new TrayController(this);

			_updateStateTimer = new System.Windows.Forms.Timer();
			// Matches the polling thread's one-second sleep, so the shown status can be up to
			// about two seconds old.
			_updateStateTimer.Interval = (int)TimeSpan.FromSeconds(1).TotalMilliseconds;
			_updateStateTimer.Tick += new EventHandler(_updateStateTimer_Tick);
			_updateStateTimer.Enabled = true;
			_updateStateTimer.Start();

			_commandClientManager.Init();

			// The first update runs at once so the icon has a state before the first tick.
			UpdateServiceState();
		}

		/// <summary>
		/// Close tray icon program.
		/// </summary>
		public void Exit()
		{
			_updateStateTimer.Stop();
			_updateStateTimer.Dispose();

			_trayController.Close();

			CloseLPRServiceController();

			if (_commandClientManager != null)
			{
				// Only signals the polling thread, which closes its own client when it leaves the
				// loop.
				_commandClientManager.Close();
				_commandClientManager = null;
			}

			Application.Exit();
		}

		private void _updateStateTimer_Tick(object sender, EventArgs e)
		{
			UpdateServiceState();
		}

		/// <summary>
		/// Check if LPR-service exists and get its status
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		private void UpdateServiceState()
		{
			// Stays Indeterminate when the service is missing or the query throws.
			ServiceStatus serviceStatus = ServiceStatus.Indeterminate;

			try
			{
				if (_lprServiceController == null)
				{
					_lprServiceController = new ServiceController(GetServiceName());		// LPR-service
				}

				// ServiceController caches Status, so without Refresh the same state would be
				// reported every tick.
				_lprServiceController.Refresh();

				switch (_lprServiceController.Status)
				{
					case ServiceControllerStatus.Running:
						serviceStatus = ServiceStatus.Running;
						break;
					case ServiceControllerStatus.StartPending:
						serviceStatus = ServiceStatus.StartPending;
						break;
					case ServiceControllerStatus.Stopped:
						serviceStatus = ServiceStatus.Stopped;
						break;
					case ServiceControllerStatus.StopPending:
						serviceStatus = ServiceStatus.StopPending;
						break;
					default:	// No other opstionsare ..Continue, ContinuePending, Paused, PausePending
						serviceStatus = ServiceStatus.Indeterminate;
						break;
				}
			}
			catch (Exception) // Taking the defensive approach here
			{	// Service not found
				// Dropped so the next tick recreates it, for example once the service has been
				// installed.
				CloseLPRServiceController();
			}

			// if the LPR-service is running, then
			// ask about its status
			Common.WCF.DataContracts.GetStatusResp statusResp = null;
			// The polled status is passed only while the service reports Running. Otherwise null
			// is passed even if an older poll result is still held.
			if (serviceStatus == ServiceStatus.Running)
			{
				statusResp = _commandClientManager.ServiceStatus;
			}

			_trayController.SetServiceStatus(serviceStatus, statusResp);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		private void CloseLPRServiceController()
		{
			if (_lprServiceController != null)
			{
				try
				{
					_lprServiceController.Close();
					_lprServiceController.Dispose();
				}
				catch (Exception) // Taking the defensive approach here.
				{
					// Do nothing
				}
				_lprServiceController = null;
			}
		}

		private static string GetServiceName()
		{
			// Must match the name the service is installed under. It is used for status queries
			// and for -startservice and -stopservice.
			return "Calbevia XProtect LPR Server";
		}
	}
}
