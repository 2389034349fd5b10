// Stand-in for the recognition engine (VideoOS.LPR.Engine.exe). It reads the commands EngineProcess writes
// and, after START, follows the feed file of its camera (feeds/<cameraId>.txt in its working folder): each
// new line is a recognition message text, written out as time<TAB>RECOGNITION<TAB>line. A missing feed file
// gives LOG WARNING_VIDEO_FEED_LOST, its return RESOLVED_VIDEO_FEED_LOST. A country module whose file
// (intrada_cm_<module>.dll) is missing gives LOG ERROR_LIBRARY_INIT, and the engine exits.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace VideoOS.LPR.Engine
{
	static class Program
	{
		static readonly object _outputLock = new object();
		static float _frameRate;
		static Thread _feedThread;

		static int Main(string[] args)
		{
			// Arguments: countries, recording server URI, camera id, token.
			string cameraId = args.Length > 2 ? args[2] : string.Empty;
			Write("TRACE", "Engine started: " + string.Join(" ", args));
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				string[] command = line.Split('\t');
				switch (command[0])
				{
					case "QUIT":
						Write("LOG", "INFO_STOPPED");
						return 0;
					case "ALIVE":
						Write("ALIVE", _frameRate.ToString("0.###", CultureInfo.InvariantCulture));
						break;
					case "FRAME_RATE":
						float.TryParse(command[1], NumberStyles.Float, CultureInfo.InvariantCulture, out _frameRate);
						break;
					case "COUNTRY_MODULES":
						foreach (string module in command[1].Split(','))
						{
							if (!File.Exists("intrada_cm_" + module + ".dll"))
							{
								Write("LOG", "ERROR_LIBRARY_INIT", module);
								Thread.Sleep(1000);
								return 1;
							}
						}
						break;
					case "START":
						if (_feedThread == null)
						{
							_feedThread = new Thread(() => FollowFeed(Path.Combine("feeds", cameraId + ".txt"))) { IsBackground = true };
							_feedThread.Start();
							Write("LOG", "INFO_STARTED");
						}
						break;
					default:
						Write("TRACE", "Setting " + line);
						break;
				}
			}
			return 0;
		}

		/// <summary>Writes each line appended to the feed file as a recognition.</summary>
		static void FollowFeed(string feedFile)
		{
			long position = File.Exists(feedFile) ? new FileInfo(feedFile).Length : 0;
			bool lost = false;
			var pending = new StringBuilder();
			while (true)
			{
				if (!File.Exists(feedFile))
				{
					if (!lost)
						Write("LOG", "WARNING_VIDEO_FEED_LOST");
					lost = true;
					position = 0;
				}
				else
				{
					if (lost)
						Write("LOG", "RESOLVED_VIDEO_FEED_LOST");
					lost = false;
					using (var stream = new FileStream(feedFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
					{
						stream.Seek(Math.Min(position, stream.Length), SeekOrigin.Begin);
						var reader = new StreamReader(stream, Encoding.UTF8);
						pending.Append(reader.ReadToEnd());
						position = stream.Length;
					}
					string text = pending.ToString();
					int end = text.LastIndexOf('\n');
					foreach (string recognition in text.Substring(0, end + 1).Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
					{
						Write("RECOGNITION", recognition);
					}
					pending.Remove(0, end + 1);
				}
				Thread.Sleep(200);
			}
		}

		static void Write(string type, params string[] parts)
		{
			lock (_outputLock)
			{
				Console.Out.WriteLine(DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "\t" + type + "\t" + string.Join("\t", parts));
				Console.Out.Flush();
			}
		}
	}
}
