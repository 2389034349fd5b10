using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Threading;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.WCF.Client;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Common.WCF.Server;

namespace VideoOS.LPR.Server.TrayController
{
	/// <summary>
	/// Polls the LPR-service for its status on a background thread.
	/// </summary>
	internal class CommandClientManager : IDisposable
	{
		/// <summary>
		/// Used when LPRWebServicePort is missing or is not an integer.
		/// </summary>
		private const int _defaultWebServicePort = 22334;

		// The latest status received from the service, null if unknown
		private volatile GetStatusResp _serviceStatus;

		private Thread _thread;

		private ServerCommandClientWrapper _serverCommandClient;

		/// <summary>
		/// Volatile because Close writes it on the UI thread while the polling thread reads it. It
		/// starts true until Init runs.
		/// </summary>
		private volatile bool _stopThread = true;

		private object commandClientLock = new object();

		public GetStatusResp ServiceStatus
		{
			get
			{
				return _serviceStatus;
			}
		}

		/// <summary>
		/// Start the status polling thread.
		/// </summary>
		public void Init()
		{
			_stopThread = false;
			_thread = new Thread(new ParameterizedThreadStart(WebServiceManagerThread));
			_thread.Name = "Web service manager thread";
			_thread.IsBackground = true;
			_thread.Start();
		}

		/// <summary>
		/// Signal the status polling thread to stop.
		/// </summary>
		public void Close()
		{
			if (_thread != null)
			{
				// Only signals the thread. The thread exits after its current poll and sleep of up
				// to a second, then clears the status and closes the client itself.
				_stopThread = true;
			}
		}

		/// <summary>
		/// Get the command client, creating it on first use.
		/// </summary>
		public IServerCommand GetServerCommandClient()
		{
			// The outer check avoids taking the lock on every poll. The inner check stops two
			// callers from each creating a client.
			if (_serverCommandClient == null)
			{
				lock (commandClientLock)
				{
					if (_serverCommandClient == null)
					{
						int port;
						if (!int.TryParse(ConfigurationManager.AppSettings["LPRWebServicePort"], out port))
						{
							port = _defaultWebServicePort;
						}

						_serverCommandClient = new ServerCommandClientWrapper("http://" + IPAddress.Loopback + ":" + port.ToString(CultureInfo.InvariantCulture));
					}
				}
			}
			return _serverCommandClient;
		}

		/// <summary>
		/// Close the command client, if any.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		public void CloseCommandClient()
		{
			if (_serverCommandClient != null)
			{
				lock (commandClientLock)
				{
					if (_serverCommandClient != null)
					{
						try
						{
							_serverCommandClient.Close();
						}
						catch (Exception) // Taking the defensive approach here.
						{
						}
						// Dropped even when Close throws, so the next poll builds a fresh client.
						_serverCommandClient = null;
					}
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Taking the defensive approach here.")]
		private void WebServiceManagerThread(object state)
		{
			while (!_stopThread)
			{
				try
				{
					IServerCommand serverCommand = GetServerCommandClient();
					GetStatusParams statusParams = new GetStatusParams();
					statusParams.ManagementServerId = Constants.LPRTrayControllerId;
					// Replaced every second, so readers see either the latest response or null.
					_serviceStatus = serverCommand.GetStatus(string.Empty, statusParams);
				}
				catch (Exception) // Taking the defensive approach here.
				{
					// On any failure the status becomes null and the client is dropped, so the
					// next poll builds a fresh one.
					_serviceStatus = null;
					CloseCommandClient();
				}
				Thread.Sleep(1000);
			}

			_serviceStatus = null;
			CloseCommandClient();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseCommandClient();
			}
		}
	}
}
