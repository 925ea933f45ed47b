/*
 * An undoable project command that swaps the contents of a caller's list. When built, it snapshots
 * the list's current items and the wanted new items. Execute and Redo refill the same list object
 * with the new items and Undo refills it with the snapshot, each followed by its optional
 * callback. Static helpers build the new item list for removing a range, removing by condition, or
 * appending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Logic.Projects;

namespace Sumo.Support.Undomanager
{
	class ListModifierCommand<T> : Logic.Projects.ProjectModifyingCommand
	{
		List<T> _reference;
		List<T> _old;
		List<T> _new;
		Action _exec;
		Action _undo;

		string _message;
		HashSet<Object> _context;

		public ListModifierCommand(List<T> reference, List<T> newList, Action exec, Action undo, string message, params Object[] context) :
			base(GSE.Project)
		{
			_context = new HashSet<Object>();
			_old = new List<T>();
			_new = new List<T>();

			_reference = reference;
			// The item lists are copied here, so later changes to reference or newList do not
			// alter what Execute and Undo restore; the items themselves are the same objects.
			_old.AddRange(reference);         //Backup everything
			_new.AddRange(newList);			  //new list should be a new list

			_exec = exec;       //Triggers to fire events
			_undo = undo;
			_message = message;
			foreach( Object c in context )
				_context.Add(c);
		}

		public override void Execute()
		{
			// Clear followed by AddRange keeps the caller's list instance, so every holder of that
			// reference sees the change.
			_reference.Clear();					//Clean up
			_reference.AddRange( _new );
			if( _exec != null )
				_exec();
		}

		public override void Undo()
		{
			_reference.Clear();					//Clean up
			_reference.AddRange( _old );
			if( _undo != null )
				_undo();
		}

		public override void Redo()
		{
			_reference.Clear();					//Clean up
			_reference.AddRange( _new );
			if( _exec != null )
				_exec();
		}

		public override string Message()
		{
			return Support.Conversion.LanguageSupport.Instance().Translate(_message);
		}

		//semantiacally correct methods to create lists!
		public static ListModifierCommand<T> RemoveAt(List<T> reference, int start, int end, Action exec, Action undo, string message, params Object[] context)
		{
			int i = 0;
			List<T> newList = new List<T>();
			foreach( T t in reference )
			{
				// Drops indexes from start up to but not including end: with five items, start 1
				// and end 3, items 0, 3 and 4 remain.
				if( (i < start) || (i >= end ) )
					newList.Add(t);
				++i;
			}
			return new ListModifierCommand<T>(reference, newList, exec, undo, message, context);
		}

		public static ListModifierCommand<T> Remove(List<T> reference, Func<T, bool> condition, Action exec, Action undo, string message, params Object[] context)
		{
			List<T> newList = new List<T>();
			foreach( T t in reference )
			{
				if( !condition.Invoke(t) )
					newList.Add(t);
			}
			return new ListModifierCommand<T>(reference, newList, exec, undo, message, context);
		}

		public static ListModifierCommand<T> Append(List<T> reference, List<T> append, Action exec, Action undo, string message, params Object[] context)
		{
			List<T> newList = reference.ToList();
			newList.AddRange(append);
			return new ListModifierCommand<T>(reference, newList, exec, undo, message, context);
		}

		public override bool InContext(Object context)
		{
			// Matches any object passed as context at construction, or whatever the base class
			// accepts.
			return _context.Contains(context) || base.InContext(context);
		}
	}
}
