/*
 * Contract for a table view over items of type P. Callers supply the data source, column
 * descriptors and a parameter descriptor, and can call Reset. Changes are reported through
 * get-only Event properties for values, units, formats, cells and expansion clicks.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using AlriBex.Support;

namespace Sumo.GUI.Basic.TableViews.Interfaces
{
    interface ISumoTableView<P>
    {
        /// <summary>
        /// These limits are write-only, so the current values cannot be read back through this
        /// interface.
        /// </summary>
        double FormatExponentialMaxLimit { set; }
        double FormatExponentialMinLimit { set; }

        List<P> DataSource { set; }

        List<IColumnDescriptor<P>> Columns
        {
            get;
            set;
        }

        IParameterDescriptor<P> ParameterDescriptor { get; set; }

        /// <summary>
        /// The event objects are get-only, so callers cannot replace them through this interface.
        /// </summary>
        Event<EventArgsTableParameterArgs<P>> ValueChanged { get; }
        Event<EventArgsFormatChanged<P>> FormatChanged { get; }
        Event<EventArgsExpansionClicked<P>> ExpansionClicked { get; }
        
        Event<EventArgsTableParameterArgs<P>> UnitChanged { get; }

        Event<EventArgsTableGeneralArgs<P>> CellChanged { get; }

        void Reset();
    }
}
