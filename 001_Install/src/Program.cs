using System;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace Install
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {

			// "config" consumes the next argument; as the last argument it is ignored.
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					case "config":
						if (i + 1 < args.Length)
							Utility.CommandConfig = args[i+1];
						i++;
						break;
					case "uninstall":
						Utility.CommandUninstall = true;
						break;
					case "exitonfinish":
						Utility.CommandExitOnFinish = true;
						break;
				}
			}

			//Configure DLL resolution for Ionic.Zip
			AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

			
			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

		/// <summary>
		/// Referenced DLLs are loaded from embedded resources named after the assembly with dots
		/// turned to underscores; a name with no such resource gives null.
		/// </summary>
		private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			string name = args.Name.Contains(',') ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");

			name = name.Replace(".", "_");
			// Satellite resource lookups return null so the runtime falls back to default
			// resources.
			if (name.EndsWith("_resources"))
				return null;

			ResourceManager rm = new ResourceManager($"{nameof(Install)}.Properties.Resources", Assembly.GetExecutingAssembly());
			byte[] dll = (byte[]) rm.GetObject(name);
			return dll == null ? null : Assembly.Load(dll);
		}
	}
}
