/*
 * Sweeps a grid of values over a scenario's selected VariableSetter controls. Init lists every
 * combination of their stepped values, and each NextSimulation call applies the next combination
 * and starts one simulation, so Init must run first.
 */
using System;
using System.Collections.Generic;
using Sumo.GUI.Panels.Simulation;
using Sumo.Support.EventArguments;
using Sumo.GUI.Basic.InputFields;

namespace Sumo.Logic.Optimization
{
	class SimulationAnalyzer : ISimulationControl
	{
		private List<VariableSetter> _setters = new List<VariableSetter>();

		private List<List<double>> _runs = new List<List<double>>();

		/// <summary>
		/// -1 means no run has started; NextSimulation increments it before Start reads it.
		/// </summary>
		private int _currentRun = -1;

		private double GetIndexedValue(VariableSetter vs, int index)
		{
			if (vs.Steps <= 1)
				return (vs.MinValue + vs.MaxValue) * 0.5;
			// Evenly spaced: MinValue 0, MaxValue 10 and 3 steps give 0, 5 and 10 for indices 0 to
			// 2; one step or fewer yields the midpoint.
			return vs.MinValue + (vs.MaxValue - vs.MinValue) * index / (vs.Steps - 1);
		}

		public bool Init(Scenario s)
		{
			_setters.Clear();
			_runs.Clear();
			foreach (object o in s.Layout.Controls)
			{
				if (o is VariableSetter)
				{
					VariableSetter vs = o as VariableSetter;
					if (vs.Selected)
						_setters.Add(vs);
				}
			}

			if (_setters.Count == 0)
				return false;

			int[] indices = new int[_setters.Count];

			// Odometer loop: the first setter's index turns fastest and carries into the next when
			// it reaches Steps. A carry past the last setter leaves j equal to the count and ends
			// the loop, so Steps 2 and 3 give 6 runs.
			for (int j = 0; j < _setters.Count; )
			{
				List<double> vals = new List<double>();
				for (int i = 0; i < _setters.Count; ++i)
				{
					vals.Add(GetIndexedValue(_setters[i], indices[i]));
				}
				_runs.Add(vals);
				for (j = 0; j < _setters.Count; ++j)
				{
					++indices[j];
					if (indices[j] < _setters[j].Steps)
						break;
					else
						indices[j] = 0;
				}
			}
			_currentRun = -1;
			return true;
		}

		private void Start()
		{
			// Start simulation
			GSE.Simulate.Invoke(new Action(() =>
			{
				List<string> details = new List<string>();
				GSE.Engine.SendCommand("restore startbutton");
				for (int i = 0; i < _setters.Count; ++i)
				{
					GSE.Logger.LogDebug("ANALYZER", $"Set parameter {_setters[i].GetString()}: {_runs[_currentRun][i]}");
					_setters[i].Value = _runs[_currentRun][i];
					_setters[i].UpdateFields();
					details.Add($"{_setters[i].GetString()} = {_setters[i].GetStringValue(_runs[_currentRun][i])}");
				}
				// Only a one-parameter sweep with start option 0 passes the variable and its range
				// to the run meta; the second argument is 0 on the first run and int.MaxValue
				// afterwards.
				if (_setters.Count == 1 && GSE.Simulate.isb_start.SelectedOption == 0)
					GSE.Engine.CurrentMeta = new Engine.SimRunMeta(details, (_currentRun == 0 ? 0 : int.MaxValue), _setters[0].GetVariableItem(true), _setters[0].MinValue, _setters[0].MaxValue);
				else
					GSE.Engine.CurrentMeta = new Engine.SimRunMeta(details, (_currentRun == 0 ? 0 : int.MaxValue), null, 0, 0);
				GSE.Engine.CurrentMeta.StatusText = $" {_currentRun+1} / {_runs.Count}";
				GSE.Simulate.StartSelectedSimulation();
			}));
		}

		public bool NextSimulation()
		{
			// False once the last run has started, or when no runs were built.
			if (_currentRun >= _runs.Count - 1)
				return false;

			++_currentRun;
			Start();
			return true;
		}

		public void DatacommEnd(CallbackEndedEventArgs e)
		{ }
	}
}
