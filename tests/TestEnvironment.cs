using System;
using System.IO;

namespace LPR.Tests
{
	/// <summary>Keeps the tests' registry in a folder of their own (Mono reads MONO_REGISTRY_PATH).</summary>
	internal static class TestEnvironment
	{
		internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "lpr-tests-" + Guid.NewGuid().ToString("N"));

		static TestEnvironment()
		{
			// The pool starts with one thread a core and grows slowly, so the first test's 1 s timers came seconds late.
			System.Threading.ThreadPool.SetMinThreads(16, 16);
			Directory.CreateDirectory(Folder);
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
		}

		internal static void Init()
		{
		}
	}
}
