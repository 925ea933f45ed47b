/*
 * Loads example projects from a folder tree into a dictionary keyed by folder name. Each folder
 * holding a matching project file becomes one Example with its path, category and preview image.
 * Only two levels are scanned: top folders get an empty category and their subfolders get the
 * parent's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;


namespace Sumo.Support.Examples
{
    class Example
    {
        #region Public Properties

        public Image Image { get; set; }

        public string DirPath { get; set; }

        public string FullPath { get; set; }

        public bool Editable { get; set; }

        public string Name { get; set; }

        public string Category { get; set; } = "";

        public List<Example> Children { get; set; }

        #endregion
    }


    class ExampleCollection
    {
        #region Public Properties

        public Dictionary<string, Example> Examples { get; private set; }

        #endregion

        #region Constructor

        public ExampleCollection()
        {
            Examples = new Dictionary<string, Example>();
        }

        #endregion

        #region Public Methods

        public void LoadExamples(string basedir)
        {
            DirectoryInfo di = new DirectoryInfo(basedir);
            foreach (DirectoryInfo d in di.GetDirectories())
            {
                LoadExampleFiles(d, "");
                foreach (DirectoryInfo sd in d.GetDirectories())
                    LoadExampleFiles(sd, d.Name);
            }
        }

        private void LoadExampleFiles(DirectoryInfo dir, string category)
        {
            // The pattern matches any extension ending in mizu; folders without such a file are
            // skipped, and only the first file returned is used.
            FileInfo[] fia = dir.GetFiles("*.*mizu");
            if (fia == null || fia.Length == 0)
                return;

            Example example = new Example();
            example.DirPath = dir.FullName;
            example.Editable = false;
            // Takes the last path segment after normalizing slashes, so ex\Pumps gives Pumps.
            example.Name = example.DirPath.Substring(example.DirPath.Replace('\\', '/').LastIndexOf('/') + 1);
            example.Category = category;
            example.FullPath = fia[0].FullName;
            // Dictionary.Add throws on a repeated name, such as the same folder name in two
            // categories, before that example's image is loaded.
            Examples.Add(example.Name, example);
            example.Image = Sumo.Logic.Projects.BasicProjectPackager.GetProjectImage(example.FullPath);
        }
        #endregion
    }
}
