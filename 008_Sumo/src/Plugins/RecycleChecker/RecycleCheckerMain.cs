using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Sumo.Logic.Projects;
using Sumo.Logic.Models;
using Sumo.Logic.Plants;

using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Logging;

using Sumo.Plugins.Interfaces;

using Sumo.Logic.Projects.V1;
using Sumo.GUI.Basic.EquationDefinitions;
using AlriBex.Support;

namespace Sumo.Plugins.RecycleChecker
{
    class RecycleCheckerMain : ISumoPlugin
    {
        private BasicProject         _project;

        public List<Pipe> SuggestedBreakers = new List<Pipe>();

        public RecycleCheckerMain()
        {
        }

		#region Interface requirements

 		/// <summary>
        /// Called at startup, after the user+group INI settings have been loaded
        /// </summary>
        public void SetDefaultINI(MixedSettingsMgr settings)
        {
        }

        /// <summary>
        /// Called after the GUI has loaded
        /// </summary>
        public void GUILoaded(Sumo.GUI.Main.MainForm mainform)
        {
        }

        /// <summary>
        /// Called right when the GUI is about to close.
        /// This method should be made as fast as possible and only handle high level data.
        /// Stuff that's done in GUILoad (loading dlls from disk, system code etc) should be undone in GUIClosed.
        /// Do not begin saving large data sets from within this method, as it will cause large delays to the closing of the GUI.
        /// </summary>
        public void GUIClosing()
        {            
        }        

        /// <summary>
        /// Called after a new project has been created, or after an old project was saved / loaded.
        /// </summary>
        /// <param name="project"></param>
        public void Init(BasicProject project)
        {
            _project = project;
        }

        /// <summary>
        /// Checks whether selected modeling aspects are consistent with used process units.
        /// </summary>
        public void QuickWarnings()
        {
            bool metal = false;
            bool disinfection = false;
            bool volumeless = false;
            bool digester = false;
            bool biofilm = false;
            bool controlph = false;


            //Detection of specific cases
            foreach (ProcUnit pu in _project.Plant.Units.Values)
            {
                switch (pu.Shared.MultiPU.CompName.ToLowerInvariant())
                {
                    case "metal": metal = true; break;
                    case "disinfection": disinfection = true; break;
                    case "digester": digester = true; break;
                    case "mbbr": biofilm = true; break;
                    case "inline ph control": controlph = true; break;
                }
                // Any attribute state other than the default counts as the unit being volumeless.
                if (pu.Attributes.IsAttributePresent("Volumeless") != default(AttributePresent)) volumeless = true;
            }            

            //Equation Criteria
            bool calcsrt = false;
            // The SRT warning only depends on whether some plant-wide equation page uses the "SRT"
            // scheme.
            foreach (GeneralEquationTab get in GSE.PlantWide.GetPages())
            {
                if (get.Chart.Scheme == "SRT") calcsrt = true;
            }

            //Global Attributes
            if (controlph && !GSE.WorkingTable.GetGlobalAttributeValue("pH"))
            {
                        TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                            LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_PHCONTROLNOPH"),
                            LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_PHCONTROLNOPH_SUGGESTION"),
                            BasicErrorTypes.Info));
            }
            if (disinfection && volumeless)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_DISINFECTIONPLUSVOLUMELESS"),
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_DISINFECTIONPLUSVOLUMELESS_SUGGESTION"),
                    BasicErrorTypes.Info));
            }
            if (metal && volumeless)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_METALPLUSVOLUMELESS"),
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_METALPLUSVOLUMELESS_SUGGESTION"),
                    BasicErrorTypes.Info));
            }
            // ContainsKey is checked first, so plants without a "Precipitation" global attribute
            // never trigger this warning.
            if (digester && _project.Plant.GlobalAttributes.ContainsKey("Precipitation") && !_project.Plant.GlobalAttributes["Precipitation"].Value)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_DIGESTERPLUSNONPRECIP"),
                    "-",
                    BasicErrorTypes.Info));
            }

            //Equation Criteria
            if (calcsrt && biofilm)
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding,
                    LanguageSupport.Instance().Translate("@INFO_TRANSLATOR_SRTWITHMBBR"),
                    "-",
                    BasicErrorTypes.Info));
            }

            //Model specific
            string msgkey = "@INFO_TRANSLATOR_" + GSE.WorkingTable.GlobalModel.Name.ToUpperInvariant();
            string suggkey = "@INFO_TRANSLATOR_" + GSE.WorkingTable.GlobalModel.Name.ToUpperInvariant() + "_SUGGESTION";

            // The empty default means that a model without a translation entry raises no message.
            // The suggestion falls back to "-" like the fixed messages above.
            string msg = LanguageSupport.Instance().TranslateEntryWithDefault(msgkey, "");
            string sugg = LanguageSupport.Instance().TranslateEntryWithDefault(suggkey, "-");
            if (!String.IsNullOrEmpty(msg))
            {
                TextBroadcaster.Broadcast(this, new SumoMessage(SumoMessageCategory.ModelBuilding, msg, sugg,
                                                                BasicErrorTypes.Info));
            }
        }

        #endregion Interface requirements

        #region Exploration

        /// <summary>
        /// Finds loops and suggests which pipe should be inserted as tag
        /// </summary>
        public void Explore()
        {
            // QuickWarnings runs as part of every exploration, so its messages come out again each
            // time Explore is called.
            this.SuggestedBreakers.Clear();
            this.QuickWarnings();
            // Maps each looping pipe to its graph node; the pipe is the graph vertex and edges
            // follow flow from one pipe to the next through a unit.
            Dictionary<Pipe, Node> edges = new Dictionary<Pipe, Node>();

            //Find the set of enabled pipes within loop
            foreach (KeyValuePair<int, Pipe> item in _project.Plant.Pipes)
            {
                // Only pipes whose units at both ends can loop take part, since a cycle can only
                // run through such units.
                if (item.Value.Input.Owner.Shared.Looping && item.Value.Output.Owner.Shared.Looping)
                {
                    edges[item.Value] = new Node(item.Value, true);
                }
            }

            //Loops to construct the graph
            foreach (KeyValuePair<Pipe,Node> item in edges)
            {
                // For each pipe, the unit at its Input end is followed to its outgoing pipes; a
                // pipe is linked to every pipe leaving the unit that feeds it.
                foreach (Connector con in item.Key.Input.Owner.Connectors)
                {
                    if (con.CType == ConIO.Outp)
                    {
                        if (con.Pipes.Count == 0)
                        {
                            continue;
                        }
                        // Only the first pipe of each output connector is followed; connectors
                        // without pipes are skipped above.
                        Pipe p = con.Pipes[0];
                        // Only the Input end is checked here, so edges[p] assumes p was also added
                        // above, meaning its Output unit loops too; otherwise the lookup throws
                        // KeyNotFoundException.
                        if (p.Input.Owner.Shared.Looping)
                        {
                            edges[p].EdgeIn.Add(item.Value);
                            item.Value.EdgeOut.Add(edges[p]);
                        }
                    }
                }
            }

            //Pipes have to be saved temporaly as they are removed temporaly
            Dictionary<Pipe,Node> backup = new Dictionary<Pipe,Node>();
            // Holds the chosen breakers in the order they are picked; this order becomes the order
            // of SuggestedBreakers.
            List<Node> loops = new List<Node>();

            bool removed = true;

            //Apply the algorithm until no longer possible
            while (edges.Count > 0)
            {
                // Removing one breaker can leave new nodes with no incoming edges, so pruning
                // starts again on every pass of the outer loop.
                removed = true;
                while (removed)
                {
                    removed = false;
                    //This method iteratively finds a node without incoming edges and removes it while updating edges of successors
                    //The process is repeated until no further nodes can be removed
                    foreach (KeyValuePair<Pipe, Node> item in edges)
                    {
                        // A node with no predecessors left cannot lie on a cycle. It is dropped
                        // and its successors lose that incoming edge, which may free them on the
                        // next sweep.
                        if (item.Value.EdgeIn.Count == 0)
                        {
                            removed = true;
                            foreach (Node edge in item.Value.EdgeOut)
                            {
                                edge.RemoveEdgeIn(item.Value);
                            }
                            continue;
                        }
                        // Survivors are copied to the other dictionary instead of being removed
                        // from edges, which is being enumerated and cannot be changed during the
                        // loop.
                        backup[item.Key] = item.Value;
                    }
                    // Swaps the two dictionaries so the survivors become the working set and the
                    // old set is cleared for reuse. The sweep repeats until one pass removes
                    // nothing.
                    Dictionary<Pipe, Node> temp = backup;
                    backup = edges;
                    edges = temp;
                    backup.Clear();
                }

                //If no nodes are left, no cycles remain
                if (edges.Count == 0)
                {
                    break;
                }

                //Find the loop breaker with the largest effect (i.e., the pipe that lies on the most cycles)
                Node breaker = SelectLoopBreaker(edges);

                //Remove the node and continue with the algorithm
                if (breaker == null) return; //Fail
                // The breaker node stays in edges. Once its outgoing edges are cleared it can only
                // sit on a cycle again as a target; pruning drops its successors and, in time, the
                // breaker itself.
                loops.Add(breaker);

                //Removal is the cutting off of one loop edge
                foreach (Node edge in breaker.EdgeOut)
                {
                    edge.RemoveEdgeIn(breaker);
                }
                breaker.EdgeOut.Clear();
            }

            //Generate output
            foreach (Node loop in loops)
            {
                this.SuggestedBreakers.Add(loop.Pipe);
            }
        }

        /// <summary>
        /// Finds the breaking point with largest effect
        /// </summary>
        /// <param name="nodes">Set of nodes</param>
        /// <returns>Breaker pipe</returns>
        public Node SelectLoopBreaker(Dictionary<Pipe, Node> nodes)
        {
            // Starts at 0 with a strict comparison, so a node must lie on at least one cycle to be
            // chosen. On equal scores the first in dictionary order wins.
            int candidate_value = 0;
            Node candidate = null;

            foreach (KeyValuePair<Pipe,Node> item in nodes)
            {
                if (item.Value.LoopBreaker)
                {
                    int eff = this.Effect(item.Value);
                    if (eff > candidate_value)
                    {
                        candidate_value = eff;
                        candidate = item.Value;
                    }
                }
            }
            return candidate;
        }

        /// <summary>
        /// Computes the effect of a loop breaker
        /// </summary>
        /// <param name="breaker">Breaker pipe</param>
        /// <returns>Number of cycles passing through the breaker</returns>
        private int Effect(Node breaker)
        {
            //Recursion
            return Effect_Rec(breaker, breaker);
        }

        /// <summary>
        /// Depth-first count of simple paths from the breaker back to itself, which is the number
        /// of simple cycles through it. Tag marks nodes on the current path and is reset on the way
        /// back, so every Tag is 0 again between calls. This can take exponential time on dense
        /// graphs.
        /// </summary>
        private int Effect_Rec(Node breaker, Node actual)
        {
            actual.Tag = 1;
            int score = 0;
            foreach (Node node in actual.EdgeOut)
            {
                if (node.Tag == 0)
                {
                    score += Effect_Rec(breaker, node);
                }
                else if (node == breaker)
                {
                    score += 1;
                }
            }
            actual.Tag = 0;
            return score;
        }

        /// <summary>
        /// Helper class to organize nodes in the graph
        /// </summary>
        internal class Node
        {
            public Pipe Pipe;
            public List<Node> EdgeOut = new List<Node>();
            public List<Node> EdgeIn = new List<Node>();
            public bool LoopBreaker;
            public int Tag = 0;

            public Node(Pipe p, bool loopbreaker)
            {
                this.Pipe = p;
                this.LoopBreaker = loopbreaker;
            }

            /// <summary>
            /// Swaps in the last element and removes from the end, which avoids shifting the list
            /// but does not keep the order of EdgeIn. Only the first matching entry is removed.
            /// </summary>
            public void RemoveEdgeIn(Node node)
            {
                int i = this.EdgeIn.IndexOf(node);
                if (i < 0) return; //Fail
                this.EdgeIn[i] = this.EdgeIn[this.EdgeIn.Count - 1];
                this.EdgeIn.RemoveAt(this.EdgeIn.Count - 1);
            }

            public override string ToString()
            {
                return Pipe.ToString();
            }
        }

        #endregion Exploration

        #region Unused interface

        public void Save(string directory, HashSet<string> includedFiles) { }
        public void Load(string directory) { }

        #endregion
    }
}
