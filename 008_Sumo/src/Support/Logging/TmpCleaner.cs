using System.IO;
using AlriBex.Support;

namespace Sumo.Support.Logging
{
	static class TmpCleaner
	{
		/// <summary>
		/// Returns true if any other process runs a program (an .exe module: the process's own,
		/// or the one a host such as mono runs) whose name starts with a known prefix, leaving out
		/// the license services and the installer. A process that has ended meanwhile, or whose
		/// modules can't be read, is passed over.
		/// </summary>
		static bool CheckSumoRunning()
		{
			var pss = System.Diagnostics.Process.GetProcesses();
			var me = System.Diagnostics.Process.GetCurrentProcess();
			foreach(var ps in pss)
				if( ps.Id != me.Id )
					try
					{
						foreach(System.Diagnostics.ProcessModule md in ps.Modules)
						{
							var nm = md.ModuleName.ToLowerInvariant();
							if( !nm.EndsWith(".exe") )
								continue;
							nm = Path.GetFileNameWithoutExtension(nm);
							var dn = "CALSATIA".ToLowerInvariant();
							if( nm.StartsWith("sumo") || nm.StartsWith("eqps") || nm.StartsWith("calsatia") )
								if( (nm.ToLowerInvariant() != dn + " network license server") &&
									(nm.ToLowerInvariant() != dn + " network license service") &&
									(nm.ToLowerInvariant() != dn + " container license service") &&
									(nm.ToLowerInvariant() != dn + "installer") )
									return true;
						}
					}
					catch(System.Exception)
					{
						// ended meanwhile, or not ours to read: passed over
					}
			return false;
		}

		public static void Execute()
		{
			try
			{
				// Shared temp and log folders are cleaned only when no other instance could still
				// be using them.
				if (!CheckSumoRunning())
				{
					CleanDirectory(GSE.Settings.TempDirectory);
					// Log files last written more than 3 days ago are deleted.
					DeleteOlder(GSE.Settings.LogDirectory, System.DateTime.Now.Subtract(new System.TimeSpan(3, 0, 0, 0)));
				}
			}
			catch (System.Exception e)
			{
				GSE.Logger.LogException(e);
            }
		}

		static void CleanDirectory_Rec(DirectoryInfo dir)
		{
			foreach(var d in dir.GetDirectories())
				CleanDirectory_Rec(d);
			foreach(var f in dir.GetFiles())
			{
				try
				{
					// Read-only files would otherwise fail to delete.
					f.IsReadOnly = false;
					SumoFileHandler.Delete(f.FullName);
				}
				catch(System.Exception e)
				{ 
					GSE.Logger.LogException(e);
				}
			}
		}

		static void CleanDirectory(string dir)
		{
			try
			{
				if( System.IO.Directory.Exists(dir) )
				{
					//no fast method since the files might be used
					CleanDirectory_Rec(new DirectoryInfo(dir));
					SumoFileHandler.DeleteDirectory(dir, true);
				}
				SumoFileHandler.CreateLocalDirectory(dir, true);
			}
			catch(System.Exception e)
			{
				GSE.Logger.LogException(e);
				// The directory is recreated even after a failure, so that it still exists.
				SumoFileHandler.CreateLocalDirectory(dir, true);
			}
		}

		static void DeleteOlder(string dir, System.DateTime date)
		{
			try
			{
				//if directory does not exist... create it!
				if( !Directory.Exists(dir) ) 
				{
					SumoFileHandler.CreateLocalDirectory(dir, false);
				}
				else
				{
					DirectoryInfo di = new DirectoryInfo(dir);
					foreach(var f in di.GetFiles())
					{
						if( f.LastWriteTime < date )
						{
							try
							{
								f.Delete();
							}
							catch(System.Exception e)
							{
								GSE.Logger.LogException(e);
							}
						}
					}
				}
			}
			catch(System.Exception e)
			{
				GSE.Logger.LogException(e);
			}
		}
	}
}
