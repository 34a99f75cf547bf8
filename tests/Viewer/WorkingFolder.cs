using System;
using System.IO;

namespace Ixrodor.Tests.Viewer
{
	/// <summary>
	/// The viewer keeps preferences.xml and reads boardlist.xml in its working folder; its tests
	/// each run in a new temporary working folder (test classes run one at a time).
	/// </summary>
	public sealed class WorkingFolder : IDisposable
	{
		public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "nicort-" + Guid.NewGuid().ToString("N"));
		readonly string saved = Environment.CurrentDirectory;

		public WorkingFolder()
		{
			Directory.CreateDirectory(Path);
			Environment.CurrentDirectory = Path;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = saved;
			Directory.Delete(Path, true);
		}
	}
}
