/*
 * Provides per-parameter actions for the parameter table: resetting a parameter to its default on
 * both the view object and the underlying Parameter, and choosing a formatter from its decimal
 * count.
 */
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Engine;
using Sumo.Support.Conversion;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class ParameterDescriptor : IParameterDescriptor<TableViewParameter>
    {
        public static readonly ParameterDescriptor Instance = new ParameterDescriptor();

        private ParameterDescriptor() : base()
        {
        }

        /// <summary>
        /// Resets the view first, then the wrapped Parameter, clears its error flag, and sends a
        /// command to the core only when the model is Initialized, so a reset before that changes
        /// local data only.
        /// </summary>
        public void Reset(SumoCore core, TableViewParameter param)
        {
            //### Reset value
            param.Value = param.Default;

            //### Reset parameter on core
            Sumo.Support.DataManipulation.Parameter coresPar = param.Tag;

            //set value
            if (param.IsArray)
            {
                // Arrays are cleared and rebuilt, and then the view's array copy is refreshed from
                // the rebuilt values.
                coresPar.ArrayValues.Clear();
                coresPar.CreateArrayValues(false);      // false means don't replace values
                coresPar.View.UpdateArrayValues(coresPar);
            }
            else
            {
                coresPar.Value = coresPar.DefaultValue;
            }

            coresPar.Errorous = false;

            //if core was initialized, update in core
            if (core.ModelLoaded == ModelLoadedStatus.Initialized)
            {
                core.CSumo_Command_Send(coresPar.GetCoreCommand(false));
            }
        }


        public Support.Conversion.IFormatter Format(TableViewParameter param)
        {
            // A negative decimal count yields no formatter (null); 0 or more yields a
            // DecimalFormatter with that many decimals.
            if (param.Decimals < 0)
            {
                return null;
            }
            else
            {
                return new DecimalFormatter() { Decimals = param.Decimals };
            }
        }
    }
}
