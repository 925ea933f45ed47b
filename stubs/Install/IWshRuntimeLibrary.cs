// Stand-in for the COM "Windows Script Host Object Model" (IWshRuntimeLibrary), compiled into the
// installer: the shortcut members it calls. Save writes the shortcut as a desktop entry file.
using System.IO;

namespace IWshRuntimeLibrary
{
	internal interface IWshShortcut
	{
		string Description { get; set; }
		string TargetPath { get; set; }
		string WorkingDirectory { get; set; }
		void Save();
	}

	internal class WshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new WshShortcut(pathLink);
		}

		private class WshShortcut : IWshShortcut
		{
			private readonly string _path;
			public string Description { get; set; }
			public string TargetPath { get; set; }
			public string WorkingDirectory { get; set; }

			public WshShortcut(string path)
			{
				_path = path;
			}

			public void Save()
			{
				File.WriteAllText(_path, string.Format("[Desktop Entry]\nType=Application\nName={0}\nExec=mono \"{1}\"\nPath={2}\n",
					Description, TargetPath, WorkingDirectory));
			}
		}
	}
}
