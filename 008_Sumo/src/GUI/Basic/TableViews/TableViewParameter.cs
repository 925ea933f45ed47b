using System;
using System.Collections.Generic;
using Sumo.Support.DataManipulation;
using Sumo.Support.Conversion;
using AlriBex.Support;
using Sumo.Engine;

namespace Sumo.GUI.Basic.TableViews
{
    /// <summary>
    /// Display wrapper around one Parameter. FromParameter builds it once and caches it on
    /// Parameter.View, so later calls only refresh the changing fields.
    /// </summary>
    internal class TableViewParameter
    {
        //This is the symbol, it is stored in code in this case
        public string Symbol { set; get; }

        //This is Name that will shown to the user
        public string Name { set; get; }

        public Double Default { set; get; }
        public Double Value { set; get; }

        /// <summary>
        /// No backing field: the current unit is stored on the wrapped Parameter, so Tag must be
        /// set before this property is read or written.
        /// </summary>
        public String CurrentUnit { set { this.Tag.CurrentUnit = value; } get { return this.Tag.CurrentUnit; } }
        public String InCodeUnit { set; get; }


        public int Decimals { set; get; }

        public Parameter Tag { set; get; } //This is the Original Parameter

        public bool IsArray { set; get; }

        /// <summary>
        /// Parsed copy of the owner's array values, with entries that fail to parse stored as NaN.
        /// Only UpdateArrayValues refills it.
        /// </summary>
        public List<double> ArrayValues { private set; get; }

        public bool AOST { set; get; }

        public bool Rule_Constant { set; get; }

        public Sumo.Support.DataManipulation.ControlOwnership Controlled { set; get; }

        public String Comment { set; get; }
        public String DefaultComment { set; get; }

        /// <summary>
        /// Private so instances come only from FromParameter; the array list is created here so
        /// UpdateArrayValues can clear it without a null check.
        /// </summary>
        private TableViewParameter()
        {
            ArrayValues = new List<double>();
        }

        public void UpdateArrayValues(Parameter owner)
        {
            // Scalar parameters keep their previous, normally empty, list; only parameters with
            // dimensions are copied.
            if (owner.Rule.Dimensions.Count == 0)
            {
                return;
            }

            int lengthX = 0;
            ArrayValues.Clear();
            foreach (string valAsString in owner.ArrayValues)
            {
                ArrayValues.Add(SumoConverter.ToDouble(valAsString, Double.NaN));
                
                lengthX++;
                // Copies at most ArrayLength entries. For example, with five stored strings and
                // ArrayLength 3, only the first three are kept.
                if (lengthX >= owner.ArrayLength)
                {
                    break;
                }
            }
        }

        public static TableViewParameter FromParameter(Parameter p)
        {
            // The cached view is built only once. Name, default, default comment and decimals are
            // not refreshed on later calls, even if the Parameter changes.
            if (p.View == null)
            {
                    TableViewParameter tap = new TableViewParameter();
                    tap.Tag = p;
                    tap.Rule_Constant = p.Rule.Constant;

                    //Set the symbol
                    tap.Symbol = p.Symbol;
                    
                    //Set the name
                    if (p.SymbolBeforeExpansion == null)
                    {
                        tap.Name = LanguageSupport.Instance().TranslateEntryWithDefault(p.Name, p.Name);
                    }
                    else
                    {
                        // Expanded parameters are translated from their name before expansion,
                        // with the expanded name as the fallback.
                        tap.Name = LanguageSupport.Instance().TranslateExpanded(p.OriginalName, p.Name);
                    }

                    //Set wether or not it is an array
                    tap.IsArray = p.Rule.Dimensions.Count > 0;
                    
                    //Set the comment
                    tap.DefaultComment = p.DefaultComment;
                 
                    //Set the default value
                    try
                    {
                        // If the default does not parse, the error is rethrown with the name,
                        // symbol and raw text so the bad entry can be found.
                        tap.Default = SumoConverter.ToDouble(p.DefaultValue);
                    }
                    catch (System.Exception ex)
                    {
                        //We should not be here, so there is probably a bug somewhere
                        throw new System.InvalidCastException
                            (p.Name + "(" + p.Symbol + ") DefaultValue '"+p.DefaultValue+"' is not in a correct format", ex);
                    }
                    
                    //Set the decimals
                    tap.Decimals = p.Decimals;
                    
                    p.View = tap;
            }

            // Everything below runs on every call, so value, AOST, comment, ownership, units and
            // array values always follow the Parameter.
            try
            {
                //Value
                if (p.Rule.Dimensions.Count == 0)
                {
                    p.View.Value = SumoConverter.ToDouble(p.Value);
                }
                else
                {
                    // Arrays have no single value; NaN marks this, and their contents live in
                    // ArrayValues.
                    p.View.Value = Double.NaN;
                }

                //Set the AOST
                p.View.AOST = p.AvailableOnSimulateTab;

                //Set the comment
                p.View.Comment = p.Comment;
                
                //Set the coloration, if the parameter is Controlled
                
                if (p.Collection != null && p.Collection.OwnerUnit != null)
                {
                    // Ownership comes from the owning unit's control data; parameters without a
                    // collection or owner unit count as not owned.
                    p.View.Controlled = p.Collection.OwnerUnit.ControlData.Owned(p.Symbol);
                }
                else
                {
                    p.View.Controlled = ControlOwnership.NotOwned;
                }

                //Set the in-Code and current units
                p.View.InCodeUnit = p.GetFinalizedUnit();
                //Needed for a hard edge case in which an array was originally unitless
                if (!UnitConverter.MasterInstance.CanConvert(p.View.InCodeUnit, p.View.CurrentUnit))
                {
                    // If the chosen unit cannot be converted from the in-code unit, it falls back
                    // to the system default marker instead of failing later.
                    p.View.CurrentUnit = "!!SystemDefault!!";
                }

                p.View.UpdateArrayValues(p);
            }
            catch (System.Exception ex)
            {
                //We should not be here, so there is probably a bug somewhere
                throw new System.InvalidCastException
                    (p.Name + "(" + p.Symbol + ") Value '" + p.Value + "' is not in a correct format", ex);
            }
            return p.View;
        }
    }
}
