/*
 * Keeps one shared registry of models keyed by name, which LoadPalette fills from the "Model base"
 * folders of the active process-code directories. Each matching file becomes an unloaded proxy
 * through LoadProxyModel, which raises ModelLoaded, and AllModelsLoaded fires once the scan ends.
 * Models are parsed later, on demand, through EnsureLoad. ResetAll puts parameters back to their
 * defaults.
 */
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Sumo.Logic.Models
{
	class ModelPalette
	{
		#region Variables
		private static ModelPalette _instance = new ModelPalette();
		private CaselessDictionary<Model> _models = new CaselessDictionary<Model>();
		#endregion

		#region Events management
		public Event<ModelEventArgs> ModelLoaded = new Event<ModelEventArgs>(true);
		public Event AllModelsLoaded = new Event(true);

		public List<string> GetModelNames()
		{
			List<string> l = new List<string>(_models.Count);

			foreach (KeyValuePair<string,Model> pair in _models) {
				// A key is listed only when it equals its model's Name in lowercase, and the
				// "none" placeholder is left out.
				if (pair.Key != "none" && pair.Key == pair.Value.Name.ToLowerInvariant()) {
					l.Add(pair.Key);
				}
			}
			return l;
		} //GetModelNames

		public Model GetModel(string name)
		{
			if (_models.ContainsKey(name)) {
				return _models[name];
			}
			return null;
		} //GetModel

		public void AddModel(string name, Model m)
		{
			// The first model added under a name wins, and later ones are ignored without notice.
			if (!_models.ContainsKey(name)) {
				_models[name] = m;
			}
		} //AddModel

		#endregion

		#region Construction
		private ModelPalette()
		{
		} //Model

		private void Ev_ModelLoaded(Model m)
		{
			ModelLoaded.Invoke(this, new ModelEventArgs(m));
		} //Ev_ModelLoaded

		private void Ev_AllModelsLoaded()
		{
			AllModelsLoaded.Invoke(this, EventArgs.Empty);
		} //Ev_AllModelsLoaded

		public static ModelPalette Instance()
		{
			return _instance;
		} //Instance
		#endregion

		#region Methods & functions
		public void LoadPalette(List<ProcessCodeInfo> directories)
		{
			_models.Clear();
			Model m = new Model();
			// The first element is read unconditionally, so directories must hold at least one
			// entry; an empty list throws.
			m.ProcessCodeInfo = directories[0];
			m.Name = "none";
			m.Parameters = new ParameterCollection(null, "Model Parameters");
			_models.Add("none", m);
			foreach (ProcessCodeInfo pci in directories) {
				if (!pci.Active) {
					continue;
				}
				string rootDir = Path.Combine(pci.Path, "Model base");
				if (Directory.Exists(rootDir)) {
					DirectoryInfo rootInfo = new DirectoryInfo(rootDir);

					foreach (FileInfo fi in rootInfo.GetFiles()) {
						// The comparison is exact, so only the lowercase ".xlsm" and ".epc"
						// extensions are picked up.
						if (fi.Extension == ".xlsm" || fi.Extension == ".epc") {
							if (SumoFileHandler.IgnoreFile(fi)) {
								continue;
							}
							LoadProxyModel(fi.FullName, "", pci);
						}
					}

					int length = rootInfo.FullName.Length;
					// Only one level of subfolders is scanned, and each subfolder's path relative
					// to the root becomes the category. For example, the root "C:\P\Model base"
					// has length 15, so "C:\P\Model base\Aerobic" yields "Aerobic".
					foreach (DirectoryInfo categoryInfo in rootInfo.GetDirectories()) {
						foreach (FileInfo fi in categoryInfo.GetFiles()) {
							if (fi.Extension == ".xlsm" || fi.Extension == ".epc") {
								if (SumoFileHandler.IgnoreFile(fi)) {
									continue;
								}
								LoadProxyModel(fi.FullName, categoryInfo.FullName.Substring(length + 1), pci);
							}
						}
					}
				}
			}
			Ev_AllModelsLoaded();
		} //LoadPalette

		public void LoadProxyModel(string path, string category, ProcessCodeInfo pci)
		{
			Model m = new Model();
			m.ProcessCodeInfo = pci;
			m.ProxyForFile = path;
			m.ExcelFile = path;
			m.Category = category;
			string[] atoms = path.Replace("\\", "/").Split('/');
			int lastIndex = atoms[atoms.Length - 1].LastIndexOf('.');
			// The name is the file name up to its last dot, so "x/Plant.v2.xlsm" gives "Plant.v2".
			// Backslashes were turned into slashes first, so either separator works.
			m.Name = atoms[atoms.Length - 1].Substring(0, lastIndex);
			// On a name clash the model seen first is kept, so earlier directories, and root files
			// before subfolders, take precedence. The clash is only reported as info.
			if (_models.ContainsKey(m.Name)) {
				TextBroadcaster.Broadcast(this, new SumoMessage(
					SumoMessageCategory.Initialization,
					LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_MODELPALETTE_MODELDUPLICATE", m.Category, m.Name, _models[m.Name].Category),
					LanguageSupport.Instance().Translate("@ERROR_DRAWINGBOARD_MODELPALETTE_MODELDUPLICATE_SUGGESTION"),
					BasicErrorTypes.Info));
				return;
			}
			_models.Add(m.Name, m);
			Ev_ModelLoaded(m);
		} //LoadProxyModel

		public bool EnsureLoad(Model m)
		{
			bool tmp = true;
			if (!m.Loaded) {
				tmp = m.LoadModel(m.ProxyForFile);
			}
			if (tmp) {
				// This runs after every successful call, even when the model was already loaded.
				GSE.UnitExpander.UpdateModelParameters(m);
			}
			return tmp;
		} //EnsureLoad

		public void ResetAll()
		{
			foreach (Model m in _models.Values) {
				// Proxies that were never loaded have no Parameters and are skipped.
				if (m.Parameters != null) {
					foreach (ParameterTable pt in m.Parameters.Tables) {
						foreach (Parameter p in pt.Rows) {
							p.Value = p.DefaultValue;
						}
					}
				}
			}
		} //ResetAll
		#endregion
	} //ModelPalette

	#region EventArgs
	class ModelEventArgs : EventArgs
	{
		public Model Model { get; set; }

		public ModelEventArgs(Model model)
		{
			Model = model;
		}
	}
	#endregion
} //Sumo.Logic.Models
