/*
 * Implements sortable model code for a bare function name. It keeps the name as one algebraic
 * identifier, reports empty left- and right-hand identifier lists, and renders itself as the name
 * followed by a semicolon. Its code location starts as a shared "#Functions" location until
 * SetCodeLocation or the CodeLocation setter replaces it. An optional LoopBreaker node supplies
 * loop-breaker identifiers.
 */
using SumoModelTranslator;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace ModelCodeSorter
{
	[ComVisible(false)]
	public class ModelCodeSorterFunction : SumoModelTranslator.Interfaces.ISortableModelCode
	{
		List<TypedIdentifier> _lhs = new List<TypedIdentifier>();
		/// <summary>
		/// _scodeloc is static and is set before any instance exists, so every new object starts
		/// with the shared location.
		/// </summary>
		private CodeLocation _codeloc = _scodeloc;
		static readonly List<Identifier> _empty = new List<Identifier>();
		static readonly CodeLocation _scodeloc = new CodeLocation("#Functions", "0");

		public ModelCodeSorterFunction(string name)
		{
			this._lhs.Add(new TypedIdentifier(name, new List<String>(), null, VariableRole.Algebraic, string.Empty));
		}

		public void SetCodeLocation(SumoModelTranslator.CodeLocation cl)
		{
			this._codeloc = cl;
		}

		public string GetLHSsymbol()
		{
			return "";
		}

		public IList<TypedIdentifier> GetLHSIdentifiers()
		{
			return new List<TypedIdentifier>();
		}

		public IList<Identifier> GetRHSIdentifiers()
		{
			return _empty;
		}


		/// <summary>
		/// ToString ends with a newline; trimming it and appending ";\n" gives one statement line,
		/// e.g. symbol foo becomes "foo;\n".
		/// </summary>
		public void ToCPPString(ref StringBuilder strBuilder)
		{
			string sb = ToString().Trim('\n');
			strBuilder.Append(sb);
			strBuilder.Append(";\n");
		}

		public override string ToString()
		{
			// Uses the scalar C++ symbol of the single identifier added by the constructor.
			return (this._lhs[0].ScalarCPPSymbol)+"\n";
		}

		public void NormalizeCode()
		{
		}
		 
		public bool IsExtendable
		{
			get { return false; }
		}

		public bool IsCodeNestingExpression
		{
			get { return false; }
		}

		public CodeLocation CodeLocation
		{
			get { return this._codeloc; }
			set { this._codeloc = value; }
		}

		public ModelCodeSorter LoopBreaker { get; set; }

		public IList<TypedIdentifier> GetLoopBreakers()
		{
			// Returns null, not an empty list, when no loopbreaker was given.
			if (LoopBreaker == null)
				return null;
			return LoopBreaker.Code.GetLHSIdentifiers();
		}

		public bool CanBeLoopbreaker
		{
			get { return false;}
		}


		public void ReplaceRightHandSideEquationVariable(string from, string to)
		{
			throw new NotSupportedException();
		}

		public CodeLocation GetCodeLocation()
		{
			return this._codeloc;
		}
	}
}
