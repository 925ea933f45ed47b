/*
 * Wraps one piece of sortable model code as a node in a dependency graph. Inp and Out hold
 * neighbouring nodes, and an incoming-edge counter is raised by IncIn and lowered by DecIn. Ready
 * is true when that counter is zero. Reset clears the edges, the counter and Finished, and keeps
 * Key, Code and NeedSort. Construction derives DependsOnSV, RequiredForDt and IsDt from the roles
 * of the code's left-hand identifiers. Equality is identity of the wrapped code object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SumoModelTranslator;
using SumoModelTranslator.Interfaces;

namespace ModelCodeSorter
{
	[ComVisible(false)]
	public class ModelCodeSorter : IEquatable<ModelCodeSorter>, IEqualityComparer<ModelCodeSorter>
	{
		/// <summary>
		/// Neighbour lists of this node, both emptied by Reset.
		/// </summary>
		private List<ModelCodeSorter> _inp = new List<ModelCodeSorter>();
		private List<ModelCodeSorter> _out = new List<ModelCodeSorter>();

		/// <summary>
		/// Count of pending incoming edges; DecIn refuses to take it below zero.
		/// </summary>
		private int _in;
		private SumoModelTranslator.Interfaces.ISortableModelCode _code;
		private string _key = "";
		private bool _finished;
		/// <summary>
		/// Defaults to true; the constructors taking a function name set it to false.
		/// </summary>
		private bool _needsort = true;

		public int Tag;

		public List<ModelCodeSorter> Out
		{
			get { return _out; }
		}

		public List<ModelCodeSorter> Inp
		{
			get { return _inp; }
		}

		public ISortableModelCode Code
		{
			get { return _code; }
		}

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		public bool Finished
		{
			get { return _finished; }
			set { _finished = value; }
		}

		public bool NeedSort
		{
			get { return _needsort; }
			set { _needsort = value; }
		}

		public void Reset()
		{
			_in = 0;
			Finished = false;
			Inp.Clear();
			Out.Clear();
		}

		//Incoming edge counter management
		public void IncIn()
		{
			_in++;
		}

		public void DecIn()
		{
			// A second DecIn after a single IncIn throws here, with the node's code in the
			// message.
			if (_in <= 0)
				throw new Exception(Code.ToString() + " incoming edge below zero");
			_in--;
		}

		public int GetIn()
		{
			return _in;
		}

		public bool Ready()
		{
			return _in == 0;
		}

		// Generic variable dependency propagation
		public bool DependsOnSV { get; set; }

		public bool RequiredForDt { get; set; }

		public ModelCodeSorter Caller { get; set; }

		public bool IsDt { get; set; }

		/// <summary>
		/// Sets DependsOnSV for state variables, accumulated state variables or the symbol
		/// Sumo__Time, and sets IsDt and RequiredForDt for derivatives or accumulated derivatives.
		/// IsDt is only ever set true here and is not reset. With a null code nothing changes.
		/// </summary>
		private void Init()
		{
			if (_code != null)
			{
				DependsOnSV = false;
				RequiredForDt = false;
				foreach (TypedIdentifier tid in _code.GetLHSIdentifiers())
				{
					if (tid.Role == VariableRole.StateVariable)
						DependsOnSV = true;

					if (tid.Role == VariableRole.Derivative)
					{
						IsDt = true;
						RequiredForDt = true;
					}

					if (tid.Role == VariableRole.AccumulatedStateVariable)
						DependsOnSV = true;

					if (tid.Role == VariableRole.AccumulatedDerivative)
					{
						IsDt = true;
						RequiredForDt = true;
					}

					if (tid.CPPSymbol == "Sumo__Time")
						DependsOnSV = true;
				}
			}
		}

		public ModelCodeSorter()
		{
		}

		public ModelCodeSorter(ISortableModelCode code, string key)
		{
			_code = code;
			_key = key;
			Init();
		}

		public ModelCodeSorter(ISortableModelCode code, string key, bool needsort)
		{
			_code = code;
			_key = key;
			_needsort = needsort;
			Init();
		}

		/// <summary>
		/// GetLHSIdentifiers of a function entry returns an empty list, so Init leaves DependsOnSV
		/// and RequiredForDt false and IsDt unset.
		/// </summary>
		public ModelCodeSorter(string function)
		{
			_code = new ModelCodeSorterFunction(function);
			_key = function;
			_needsort = false;
			Init();
		}

		public ModelCodeSorter(string function, CodeLocation cl)
		{
			var msf = new ModelCodeSorterFunction(function);
			msf.SetCodeLocation(cl);
			_code = msf;
			_key = function;
			_needsort = false;
			Init();
		}

		/// <summary>
		/// The loopbreaker is stored on the function object, whose GetLoopBreakers then reports the
		/// loopbreaker's left-hand identifiers.
		/// </summary>
		public ModelCodeSorter(string function, CodeLocation cl, ModelCodeSorter loopbreaker)
		{
			var msf = new ModelCodeSorterFunction(function);
			msf.SetCodeLocation(cl);
			_code = msf;
			_key = function;
			_needsort = false;
			msf.LoopBreaker = loopbreaker;
			Init();
		}

		/// <summary>
		/// Equal only when both have exactly the same runtime type and wrap the same code object;
		/// Key is ignored.
		/// </summary>
		public bool Equals(ModelCodeSorter other)
		{
			if (other == null) return false;
			if (GetType() != other.GetType()) return false;
			return ReferenceEquals(_code, other._code);
		}

		public bool Equals(ModelCodeSorter x, ModelCodeSorter y)
		{
			if (x == null || y == null) return false;
			return ReferenceEquals(x._code, y._code);
		}

		/// <summary>
		/// Hashes the wrapped code, so nodes sharing a code object land in the same bucket,
		/// matching the reference test in Equals; obj must have a non-null code.
		/// </summary>
		public int GetHashCode(ModelCodeSorter obj)
		{
			return obj._code.GetHashCode();
		}

		public override string ToString()
		{
			return Code.ToString() + "CL: " + Code.CodeLocation.ToString();
		}
	}

}
