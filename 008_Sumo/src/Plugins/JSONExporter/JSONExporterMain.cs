using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;
using Sumo.Plugins.Interfaces;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Sumo.Plugins.JSONExporter
{
	/// <summary>
	/// Writes the loaded model's state as JSON (exported.json) when a project is saved with a DTT
	/// licence: the project name, the simulated time and every core variable with its unit and value.
	/// It owns the writer; the root object closes it when disposed.
	/// </summary>
	class JSONExporterMain : ISumoPlugin, JSONParent
	{
		private StreamWriter _writer;

		public void SetDefaultINI(MixedSettingsMgr settings) {}

		public void GUILoaded(MainForm mainform) {}

		public void GUIClosing() {}

		public void Init(BasicProject project) {}

		public void Load(string directory) {}

		public void Save(string directory, HashSet<string> includedFiles) {}

		public StreamWriter GetWriter()
		{
			return _writer;
		}

		public void ChildDisposed()
		{
			_writer.Close();
			_writer = null;
		}

		public void ExportJSON(string path)
		{
			_writer = new StreamWriter(path);
			var core = GSE.Engine.Core;
			using (var root = new JSONNode(this, null, false))
			{
				root.Value("project", GSE.Project.Name);
				root.Value("time", core.CSumo_Var_Get("Sumo__Time"));
				using (var variables = new JSONNode(root, "variables", false))
				{
					foreach (var v in core.Variables.Values.OrderBy(v => v.FullName, StringComparer.Ordinal))
					{
						using (var variable = new JSONNode(variables, v.FullName, false))
						{
							variable.Value("unit", v.InCodeUnit);
							string value = core.CSumo_Var_Get(v.FullName);
							if (v.Type == Sumo.Engine.CType_e.REALARRAY)
							{
								using (var array = new JSONNode(variable, "value", true))
									foreach (var element in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
										array.Value(null, element);
							}
							else
								variable.Value("value", value);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// A JSON object or array written to its parent's writer: opened when created (with its name when
	/// the parent is an object), closed when disposed.
	/// </summary>
	internal class JSONNode : JSONParent, IDisposable
	{
		private readonly JSONParent _parent;
		private readonly bool _array;
		private bool _hasMembers;

		public JSONNode(JSONParent parent, string name, bool array)
		{
			_parent = parent;
			_array = array;
			(parent as JSONNode)?.Member(name);
			GetWriter().Write(array ? "[" : "{");
		}

		public StreamWriter GetWriter()
		{
			return _parent.GetWriter();
		}

		/// <summary>
		/// The separator was written when the child opened, so nothing is left to do here.
		/// </summary>
		public void ChildDisposed() {}

		/// <summary>
		/// Writes a number when the text is one, null for NaN or infinity, and a string otherwise.
		/// </summary>
		public void Value(string name, string text)
		{
			Member(name);
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
				GetWriter().Write(double.IsNaN(d) || double.IsInfinity(d) ? "null" : d.ToString("R", CultureInfo.InvariantCulture));
			else
				GetWriter().Write(Quote(text ?? ""));
		}

		private void Member(string name)
		{
			if (_hasMembers)
				GetWriter().Write(",");
			_hasMembers = true;
			if (!_array)
				GetWriter().Write(Quote(name) + ":");
		}

		private static string Quote(string text)
		{
			var sb = new System.Text.StringBuilder("\"");
			foreach (char c in text)
			{
				if (c == '"' || c == '\\')
					sb.Append('\\').Append(c);
				else if (c < ' ')
					sb.AppendFormat("\\u{0:x4}", (int)c);
				else
					sb.Append(c);
			}
			return sb.Append('"').ToString();
		}

		public void Dispose()
		{
			GetWriter().Write(_array ? "]" : "}");
			_parent.ChildDisposed();
		}
	}
}
