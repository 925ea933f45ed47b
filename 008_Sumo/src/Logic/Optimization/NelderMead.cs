/*
 * Runs a bounded Nelder–Mead simplex minimisation as an ask-and-tell state machine. The caller
 * takes a point from NextRun, evaluates it elsewhere, and reports the result through
 * SetObjFunValue before asking again. NextRun dispatches on _currentState to one step method,
 * which reads the value just reported for _currentSet and picks the next trial point. Evaluated
 * vertices live in _hasRun, and points still waiting for a value live in _toRun. Trial points stay
 * unbounded inside the simplex and are folded into the bounds only when handed out. A null from
 * NextRun means the search has stopped, and GetBestGuess then holds the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sumo.Logic.Optimization
{
    class NelderMead
    {
        /// <summary>
        /// Threshold on the normalised squared distance of the worst vertex from the centroid; it
        /// is checked only when an inside contraction is chosen.
        /// </summary>
        public double RelXTol = 0.0001;
        /// <summary>
        /// Limit on StartStep calls: the search ends on the call where IterationCount would exceed
        /// it, so at most MaxIter reflections are proposed.
        /// </summary>
        public int MaxIter = 200;

        public double Reflect = 1;
        /// <summary>
        /// Expand and Contract scale the vector from the centroid to the reflected point, not the
        /// vector to the worst vertex.
        /// </summary>
        public double Expand = 2;
        public double Contract = 0.5;
        public double Shrink = 0.5;

        private int N;

        List<Bounds> _bounds;

        public int IterationCount { get; private set; }

        enum NMState
        {
            Init,
            StartStep,
            Reflection,
            Expansion,
            ContractionInside,
            ContractionOutside,
            Finished
        }

        /// <summary>
        /// Vertices that still need a value. They are taken from the end, so after a shrink the
        /// vertex queued last is evaluated first.
        /// </summary>
        List<OptimizationParameterSet> _toRun = new List<OptimizationParameterSet>();
        /// <summary>
        /// Evaluated vertices, N + 1 once complete. After StartStep sorts them, index 0 is the best
        /// and index N the worst.
        /// </summary>
        List<OptimizationParameterSet> _hasRun = new List<OptimizationParameterSet>();



        OptimizationParameterSet _currentSet;

        double[] _centeroid;

        NMState _currentState;
        /// <summary>
        /// Single buffer returned by GetKerneledValues, so every array handed out by NextRun or
        /// GetBestGuess is overwritten by the next call.
        /// </summary>
        double[] _kerneledValues;
        double _storedError;
        /// <summary>
        /// Scratch vertices. Accepting one swaps its arrays with the worst vertex, so the scratch
        /// object then reuses the discarded vertex's storage.
        /// </summary>
        OptimizationParameterSet _reflectedPoint;
        OptimizationParameterSet _expandedPoint;
        OptimizationParameterSet _contractedPoint;

        /// <summary>
        /// Asks HyperCube for N + 1 starting points within the bounds. All of them are evaluated
        /// before the first reflection.
        /// </summary>
        public void Init(List<double> init, List<Bounds> bounds)
        {
            SetupMemory(bounds);
            var sim_points = HyperCube.GeneratePoints(init, _bounds, _bounds.Count + 1);
            foreach (var v in sim_points)
            {
                _toRun.Add(new OptimizationParameterSet(v));
            }
        }
        /// <summary>
        /// Keeps the caller's arrays by reference, so a shrink moves them in place. StartStep
        /// expects N + 1 of them.
        /// </summary>
        public void Init(List<double[]> simplex, List<Bounds> bounds)
        {
            SetupMemory(bounds);
            foreach (var v in simplex)
            {
                _toRun.Add(new OptimizationParameterSet(v));
            }
        }

        /// <summary>
        /// Index 0 is the best vertex only once StartStep has sorted the list; it is returned
        /// folded into the bounds, in the shared buffer.
        /// </summary>
        public double[] GetBestGuess()
        {
            if (_hasRun.Count == 0) return null;
            var (k, _) = GetKerneledValues(_hasRun[0].Parameters);
            return k;
        }

        public double GetBestValue()
        {
            if (_hasRun.Count == 0) return double.PositiveInfinity;
            return _hasRun[0].Value;
        }

        public void SetObjFunValue(double value)
        {
            // _currentSet is whatever NextRun handed out last, so this must be called exactly once
            // between two NextRun calls.
            _currentSet.Value = _storedError + value;
        }

        public double[] NextRun()
        {
            var v = NextRun_Unkerneled();
            if (v == null) return null;
            var (vws, a) = GetKerneledValues(v);
            _storedError = a;
            return vws;
        }

        private void SetupMemory(List<Bounds> bounds)
        {
            // Copies the bounds list and resets all state, so Init may be called again on the same
            // instance.
            _bounds = bounds.ToList();
            N = bounds.Count;
            IterationCount = 0;
            _centeroid = new double[N];
            _currentState = NMState.Init;
            _toRun.Clear();
            _hasRun.Clear();
            _currentSet = null;

            _reflectedPoint = new OptimizationParameterSet(N);
            _expandedPoint = new OptimizationParameterSet(N);
            _contractedPoint = new OptimizationParameterSet(N);
            _kerneledValues = new double[N];
        }

        /// <summary>
        /// Moves each queued vertex into _hasRun as it is handed out, so the next reported value
        /// lands on it; after the last one, the next call starts an iteration.
        /// </summary>
        private double[] NextRun_Init()
        {
            _currentSet = _toRun[_toRun.Count - 1];
            _toRun.RemoveAt(_toRun.Count - 1);
            _hasRun.Add(_currentSet);
            if (_toRun.Count == 0)
            {
                _currentState = NMState.StartStep;
            }
            return _currentSet.Parameters;
        }

        private void CalcCenteroid()
        {
            for (var i = 0; i < _centeroid.Length; i++)
            {
                _centeroid[i] = 0;
            }
            // Sums only indices 0..N-1 of the sorted list, leaving the worst vertex out of the
            // centroid.
            for (var i = 0; i < N; i++)
            {
                for (var j = 0; j < _centeroid.Length; j++)
                {
                    _centeroid[j] += _hasRun[i].Parameters[j];
                }
            }
            for (var i = 0; i < _centeroid.Length; i++)
            {
                _centeroid[i] /= N;
            }

        }

        private double[] NextRun_StartStep()
        {
            _hasRun.Sort();
            IterationCount += 1;
            if (IterationCount > MaxIter)
            {
                _currentState = NMState.Finished;
                return null;
            }
            CalcCenteroid();
            for (var i = 0; i < _centeroid.Length; i++)
            {
                // Reflects the worst vertex through the centroid: with centroid 1, worst 3 and
                // Reflect 1, the trial coordinate is 1 + (1 − 3) = −1.
                _reflectedPoint.Parameters[i] = _centeroid[i] + Reflect * (_centeroid[i] - _hasRun[N].Parameters[i]);
            }
            _currentState = NMState.Reflection;
            _currentSet = _reflectedPoint;
            return _currentSet.Parameters;
        }

        private double[] NextRun_Reflection()
        {
            // Better than the best tries an expansion; better than the second worst is accepted;
            // better than the worst tries an outside contraction; otherwise an inside contraction
            // follows.
            if (_currentSet.Value < _hasRun[0].Value)
            {
                _currentState = NMState.Expansion;
                for (var i = 0; i < _centeroid.Length; i++)
                {
                    _expandedPoint.Parameters[i] = _centeroid[i] + Expand * (_reflectedPoint.Parameters[i] - _centeroid[i]);
                }

                _currentSet = _expandedPoint;
                return _currentSet.Parameters;
            }
            else if (_currentSet.Value < _hasRun[N - 1].Value)
            {
                _currentState = NMState.StartStep;
                // The accepted point replaces the worst vertex, and the next reflection is
                // returned without a further evaluation.
                _hasRun[N].Swap(_reflectedPoint);
                return NextRun_StartStep();
            }
            else if (_currentSet.Value < _hasRun[N].Value)
            {
                _currentState = NMState.ContractionOutside;
                for (var i = 0; i < _centeroid.Length; i++)
                {
                    _contractedPoint.Parameters[i] = _centeroid[i] + Contract * (_reflectedPoint.Parameters[i] - _centeroid[i]);
                }

                _currentSet = _contractedPoint;
                return _currentSet.Parameters;
            }
            else
            {
                _currentState = NMState.ContractionInside;
                double dist = 0;
                for (var i = 0; i < _centeroid.Length; i++)
                {
                    double diff = _hasRun[N].Parameters[i] - _centeroid[i];
                    // Each difference is scaled by the smaller of the bound width and the
                    // centroid's magnitude, floored at 1e-5. With width 10, centroid 2 and diff
                    // 0.01, the term is 0.0001 / 4 = 0.000025.
                    double denom = Math.Max(1e-5, Math.Min(_bounds[i].Max - _bounds[i].Min, Math.Abs(_centeroid[i])));
                    dist += (diff * diff) / denom / denom;
                    _contractedPoint.Parameters[i] = _centeroid[i] + Contract * diff;
                }
                if (dist < RelXTol)
                {
                    _currentState = NMState.Finished;
                    return null;
                }
                _currentSet = _contractedPoint;
                return _currentSet.Parameters;
            }
        }


        private double[] NextRun_Expansion()
        {
            // Keeps the better of the reflected and expanded points; a tie goes to the expanded
            // one.
            if (_reflectedPoint.Value < _expandedPoint.Value)
            {
                _hasRun[N].Swap(_reflectedPoint);
            }
            else
            {
                _hasRun[N].Swap(_expandedPoint);
            }
            _currentState = NMState.StartStep;
            return NextRun_StartStep();
        }

        private double[] NextRun_ContractionOutSide()
        {
            // The outside contraction must beat the reflected point; otherwise the whole simplex
            // shrinks.
            if (_contractedPoint.Value < _reflectedPoint.Value)
            {
                _hasRun[N].Swap(_contractedPoint);
                _currentState = NMState.StartStep;
                return NextRun_StartStep();
            }
            else
            {
                return NextRun_Shrinking();
            }
        }

        private double[] NextRun_ContractionInside()
        {
            if (_contractedPoint.Value < _hasRun[N].Value)
            {
                _hasRun[N].Swap(_contractedPoint);
                _currentState = NMState.StartStep;
                return NextRun_StartStep();
            }
            else
            {
                return NextRun_Shrinking();
            }
        }

        /// <summary>
        /// Moves every vertex except the best toward the best by the Shrink factor and requeues
        /// them, so the N moved vertices are re-evaluated in Init state while the best keeps its
        /// value.
        /// </summary>
        private double[] NextRun_Shrinking()
        {
            // Walking down from N keeps the indices still to visit valid after each RemoveAt.
            for (var i = N; i > 0; i--)
            {
                for (var j = 0; j < N; j++)
                {
                    _hasRun[i].Parameters[j] = _hasRun[0].Parameters[j] + Shrink * (_hasRun[i].Parameters[j] - _hasRun[0].Parameters[j]);
                }
                _toRun.Add(_hasRun[i]);
                _hasRun.RemoveAt(i);
            }
            _currentState = NMState.Init;
            return NextRun_Init();
        }

        private double[] NextRun_Unkerneled()
        {
            switch (_currentState)
            {
                case NMState.Init:
                    return NextRun_Init();
                case NMState.StartStep:
                    return NextRun_StartStep();
                case NMState.Reflection:
                    return NextRun_Reflection();
                case NMState.Expansion:
                    return NextRun_Expansion();
                case NMState.ContractionOutside:
                    return NextRun_ContractionOutSide();
                case NMState.ContractionInside:
                    return NextRun_ContractionInside();
            }
            // Finished has no case, so every call after the end returns null.
            return null;
        }

        /// <summary>
        /// Mirrors a value back across whichever bound it passed until it lies inside. With bounds
        /// 0..10, 12 becomes 8, and 23 becomes −3 and then 3. The penalty returned is zero.
        /// </summary>
        private (double, double) ZigZagBound(double min, double x, double max)
        {
            while (x < min || x > max)
            {
                if (x > max)
                {
                    x = 2 * max - x;
                }
                else
                {
                    x = 2 * min - x;
                }
            }
            return (x, 0);
        }

        private (double, double) Punish(double min, double x, double max)
        {
            if (x < min)
            {
                return (min, min - x);
            }
            else if (x > max)
            {
                return (max, x - max);
            }
            return (x, 0);
        }

        private (double[] values, double penalty) GetKerneledValues(double[] v)
        {
            double penalty = 0;
            for (var i = 0; i < N; i++)
            {
                double add_penalty;
                (_kerneledValues[i], add_penalty) = ZigZagBound(_bounds[i].Min, v[i], _bounds[i].Max);
                penalty += add_penalty;
            }
            return (_kerneledValues, penalty);
        }
    }

    /// <summary>
    /// Vertex of the simplex. Ordering is by Value, so List.Sort arranges vertices from best to
    /// worst.
    /// </summary>
    class OptimizationParameterSet : IComparable<OptimizationParameterSet>
    {
        public double[] Parameters;
        public double Value;

        // get from controls (init) or from run
        public OptimizationParameterSet(double[] parameters)
        {
            Parameters = parameters;
        }

        // auxiliary
        public OptimizationParameterSet(int parameterCount)
        {
            Parameters = new double[parameterCount];
        }

        public int CompareTo(OptimizationParameterSet obj)
        {
            return Value.CompareTo(obj.Value);
        }

        /// <summary>
        /// Exchanges array references and values rather than copying contents, so each object ends
        /// up owning the other's array.
        /// </summary>
        public void Swap(OptimizationParameterSet other_changed)
        {
            // note: 'changed' vars must be changed!
            var tVal = Value;
            var tPar = Parameters;

            Value = other_changed.Value;
            Parameters = other_changed.Parameters;

            other_changed.Value = tVal;
            other_changed.Parameters = tPar;

        }
    }
}
