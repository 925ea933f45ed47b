/*
 * An undoable command that spaces the selected process units evenly along one axis, keeping the
 * outer edges of the first and last unit where they are. The constructor sorts the units by their
 * top-left coordinate on that axis and computes the old and new positions once. Execute and Redo
 * apply _new and Undo applies _old, each indexed in step with the sorted _selected list.
 */
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Sumo.GUI.Basic.Drawingboards.Commands
{
    class DistributeProcUnits:ProjectModifyingCommand
    {
        private class PosComparer : IComparer<ProcUnit>
        {
            private bool _horizontal;
            public PosComparer(bool horizontal)
            {
                _horizontal = horizontal;
            }
            /// <summary>
            /// Compares only the chosen axis of the top-left corner; List.Sort does not keep a
            /// fixed order for ties.
            /// </summary>
            public int Compare(ProcUnit x, ProcUnit y)
            {
                if (_horizontal)
                {
                    return x.TopLeftLocation.X.CompareTo(y.TopLeftLocation.X);
                }
                else
                {
                    return x.TopLeftLocation.Y.CompareTo(y.TopLeftLocation.Y);
                }   
            }
        }

        protected bool _horizontal;

        protected List<ProcUnit> _selected = new List<ProcUnit>();
        protected List<PointF> _old = new List<PointF>();
        protected List<PointF> _new = new List<PointF>();

        public DistributeProcUnits(BasicProject project, IEnumerable<ProcUnit> selected, bool horizontal):base(project)
        {
            _horizontal = horizontal;
            _selected.AddRange(selected);
            _selected.Sort(new PosComparer(_horizontal));


            float dist, first, last, empdist;


            if (_horizontal)
            {
                first = _selected.First().TopLeftLocation.X;
                last = _selected.Last().TopLeftLocation.X + _selected.Last().Width;
            }
            else
            {
                first = _selected.First().TopLeftLocation.Y;
                last = _selected.Last().TopLeftLocation.Y + _selected.Last().Height;
            }
            // The span from the first unit's start to the last unit's end, minus the sizes of all
            // units, leaves the total free space.
            dist = last - first;
            foreach (var p in _selected)
            {
                if (_horizontal)
                {
                    dist -= p.Width;
                }
                else
                {
                    dist -= p.Height;
                }
            }

            var cur = first;
            // Splits the free space evenly over the gaps between neighbours. Example: widths 10,
            // 20 and 10 at X 0, 15 and 60 give span 70, free space 30 and gaps of 15, so the new X
            // values are 0, 25 and 60.
            empdist = dist / (_selected.Count - 1);

            foreach (var proc in _selected)
            {
                _old.Add(proc.TopLeftLocation);
                if (_horizontal)
                {
                    // Only the coordinate on the chosen axis changes; the other is kept.
                    _new.Add(new PointF(cur, proc.TopLeftLocation.Y));
                    cur += proc.Width + empdist;
                }
                else
                {
                    _new.Add(new PointF(proc.TopLeftLocation.X, cur));
                    cur += proc.Height + empdist;
                }
            }
        }

        public override void Execute()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _new[i];
            }
        }

        public override void Undo()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _old[i];
            }
        }

        public override void Redo()
        {
            for (int i = 0; i < _selected.Count; i++)
            {
                _selected[i].TopLeftLocation = _new[i];
            }
        }

        public override string Message()
        {
            return LanguageSupport.Instance().Translate(_horizontal ? "@TR_GUI_UNDO_DISTRIBUTEUNITS_HORIZONTAL" : "@TR_GUI_UNDO_DISTRIBUTEUNITS_VERTICAL");
        }
    }
}
