/*
 * Builds the application's static plugin registry. LoadPlugins creates each plugin and appends it
 * to Plugins in a fixed order. It also keeps four of these instances in typed properties so that
 * other code can reach them directly. The HitNRun command-line flag decides whether RunNCompile
 * joins the list.
 */
using System.Collections.Generic;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.AddonInstaller;
using Sumo.Plugins.AddonUninstaller;
using Sumo.Plugins.DebugCharts;
using Sumo.Plugins.DMQClient;
using Sumo.Plugins.Interfaces;
using Sumo.Plugins.ModelChecker;
using Sumo.Plugins.OpcUa;
using Sumo.Plugins.PRITAVIK;
using Sumo.Plugins.PUConverter;
using Sumo.Plugins.RecycleChecker;
using Sumo.Plugins.Testing;
using Sumo.Plugins.VariableFilter;
using Sumo.Plugins.XmlDebugger;

namespace Sumo.Plugins
{
	static class PluginList
	{
		/// <summary>
		/// Starts empty and is only ever appended to, so calling LoadPlugins twice would add a
		/// second instance of every plugin.
		/// </summary>
		public static List<ISumoPlugin> Plugins { get; private set; } = new List<ISumoPlugin>();
		/// <summary>
		/// These typed properties stay null until LoadPlugins runs, and each one points at the same
		/// instance held in Plugins.
		/// </summary>
		public static RecycleCheckerMain RecycleChecker { get; private set; }
		public static TestingMain Testing { get; private set; }
		public static PUConverterMain PUConverter { get; private set; }
		public static JSONExporter.JSONExporterMain JSONExporter { get; private set; }

		public static void LoadPlugins()
		{
			RecycleChecker = new RecycleCheckerMain();
			Plugins.Add(RecycleChecker);
			Plugins.Add(new XmlDebuggerMain());

			Testing = new TestingMain();
			Plugins.Add(Testing);
			Plugins.Add(new OpcUa.OpcUaPlugin());
			PUConverter = new PUConverterMain();
			Plugins.Add(PUConverter);
			Plugins.Add(new DebugChartsMain());
			Plugins.Add(new AddonInstallerMain());
			Plugins.Add(new DMQClientMain());
			Plugins.Add(new ModelCheckerMain());
			JSONExporter = new JSONExporter.JSONExporterMain();
			Plugins.Add(JSONExporter);
			Plugins.Add(new VariableFilterMain());
			Plugins.Add(new PRITAVIKMain());

			if (GSE.CommandLineArguments.HitNRun)
			{
				Plugins.Add(new RunNCompile());
			}

			// Added after the optional RunNCompile entry, so the uninstaller always ends the list.
			Plugins.Add(new AddonUninstaller.AddonUninstallerMain());
		}
	}
}
