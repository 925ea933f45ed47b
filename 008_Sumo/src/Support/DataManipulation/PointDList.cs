using System;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.Conversion;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// The points of one chart stream, appended in order. The extremes are kept in native units
    /// as points arrive and converted when asked for.
    /// </summary>
    class PointDList
    {
        private readonly BlockList<PointD> _list = new BlockList<PointD>();
        private double _minX, _maxX, _minY, _maxY;

        public PointDList()
        {
            Clear();
        }

        public int Count { get { return _list.Count; } }
        public BlockListIterator<PointD> Start { get { return _list.Start; } }
        public BlockListIterator<PointD> TagFast { get { return _list.TagFast; } set { _list.TagFast = value; } }

        public PointD LastAdded { get; private set; }

        /// <summary>
        /// True while every point lies right of the one before it.
        /// </summary>
        public bool StrictMonotonGrowing { get; private set; }

        /// <summary>
        /// Set by the chart when the stream keeps only its latest point.
        /// </summary>
        public bool FirstPointMode { get; set; }

        public void Add(PointD p)
        {
            if (_list.Count > 0 && !(p.X > LastAdded.X))
                StrictMonotonGrowing = false;
            _list.Add(p);
            LastAdded = p;
            _minX = Math.Min(_minX, p.X);
            _maxX = Math.Max(_maxX, p.X);
            _minY = Math.Min(_minY, p.Y);
            _maxY = Math.Max(_maxY, p.Y);
        }

        public void Clear()
        {
            _list.Clear();
            LastAdded = new PointD(0, 0);
            StrictMonotonGrowing = true;
            FirstPointMode = false;
            _minX = _minY = double.PositiveInfinity;
            _maxX = _maxY = double.NegativeInfinity;
        }

        public double MinX(UnitConverter.Conversion uc) { return Count == 0 ? double.PositiveInfinity : Math.Min(Convert(_minX, uc, AlterFunction.Identity), Convert(_maxX, uc, AlterFunction.Identity)); }
        public double MaxX(UnitConverter.Conversion uc) { return Count == 0 ? double.NegativeInfinity : Math.Max(Convert(_minX, uc, AlterFunction.Identity), Convert(_maxX, uc, AlterFunction.Identity)); }
        public double MinY(UnitConverter.Conversion uc, AlterFunction af) { return Count == 0 ? double.PositiveInfinity : Math.Min(Convert(_minY, uc, af), Convert(_maxY, uc, af)); }
        public double MaxY(UnitConverter.Conversion uc, AlterFunction af) { return Count == 0 ? double.NegativeInfinity : Math.Max(Convert(_minY, uc, af), Convert(_maxY, uc, af)); }

        /// <summary>
        /// The mean of the shown values; NaN for an empty stream.
        /// </summary>
        public double Avg(UnitConverter.Conversion uc, AlterFunction af)
        {
            double sum = 0;
            int n = 0;
            for (var it = Count == 0 ? null : Start; it != null && n < Count; it = it.Next, n++)
                sum += Convert(it.Value.Y, uc, af);
            return sum / n;
        }

        private static double Convert(double native, UnitConverter.Conversion uc, AlterFunction af)
        {
            return TimeLine.ConvertFromInCode(native, uc, af);
        }
    }
}
