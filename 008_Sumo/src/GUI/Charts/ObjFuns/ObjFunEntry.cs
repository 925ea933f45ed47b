/*
 * Holds one objective-function row and the shared catalogues of error functions it picks from. A
 * point error compares a value with its target at one sample, and a series error reduces the list
 * of those point errors to one number. ObjFunError.Options bundles named pairs of both, and an
 * entry selects a pair by index. The option lists and their static members are shared by all
 * entries, so code elsewhere can test an entry's choice by reference comparison against those
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sumo.Engine;
using Sumo.GUI.Charts.Timecharts;
using Sumo.GUI.Charts.Timecharts.CustomCharts;

namespace Sumo.GUI.Charts.ObjFuns;

/// <summary>
/// Mutable state for one row: the referenced variable, its latest value, target, weight, units and
/// the point errors gathered during a run.
/// </summary>
class ObjFunEntry
{
    public VariableItem Reference { get; set; }
    public double Value { get; set; }
    public double LastValue { get; set; }
    public double LastError { get; set; }
    /// <summary>
    /// Defaults to a constant target of 0, held in the in-code unit.
    /// </summary>
    public IObjFunTarget Target { get; set; } = new ObjFunConstantTarget(0);
    public double Weight { get; set; } = 1;
    public string InCodeUnit { get; set; }
    public string CurrentUnit { get; set; }
    /// <summary>
    /// The private setter means only Clone's initializer replaces the list; targets fill it in
    /// place through AddDatapoint.
    /// </summary>
    public List<double> Values { get; private set; } = new List<double>();
    /// <summary>
    /// Both parts null means no target line is shown, and targets test for that before redrawing.
    /// </summary>
    public (TimeChartTab, TimeLine) TargetLine { get; set; } = (null, null);

    public ObjFunIndividualError ErrorCalc { get; set; }
    public ObjFunSeriesError SeriesErrorCalc { get; set; }
    public string FunctionString { get; set; }

    /// <summary>
    /// An out-of-range index sets only the custom key and leaves both error functions unchanged, so
    /// on a fresh entry they would stay null.
    /// </summary>
    private void SetErrorFunction(int index)
    {
        if(index >= 0 && index < ObjFunError.Options.Count)
        {
            FunctionString = ObjFunError.Options[index].Item1;
            SeriesErrorCalc = ObjFunError.Options[index].Item2;
            ErrorCalc = ObjFunError.Options[index].Item3;
        }
        else
        {
            FunctionString = "@TR_GUI_GENERALBUTTON_CUSTOM";
        }
    }

    public ObjFunEntry()
    {
        // Index 0 selects the relative squared difference reduced by RootAvg.
        SetErrorFunction(0);
    }

    /// <summary>
    /// A shallow copy: the Values list is shared, so point errors added through either entry appear
    /// in both.
    /// </summary>
    public ObjFunEntry Clone()
    {
        return new ObjFunEntry()
        {
            Reference = Reference,
            Weight = Weight,
            Target = Target,
            Value = Value,
            LastValue = LastValue,
            LastError = LastError,
            InCodeUnit = InCodeUnit,
            CurrentUnit = CurrentUnit,
            Values = Values,
            TargetLine = TargetLine,
            ErrorCalc = ErrorCalc,
            SeriesErrorCalc = SeriesErrorCalc,
            FunctionString = FunctionString
        };
    }
}

/// <summary>
/// A named function of (value, target) giving the error at one sample; the name is a translation
/// key.
/// </summary>
class ObjFunIndividualError
{
    public string Name;
    public Func<double, double, double> Function;
    public ObjFunIndividualError(string name, Func<double, double, double> function)
    {
        Name = name;
        Function = function;
    }
    /// <summary>
    /// A linear search by name; an unknown name falls back to Diff, the first option, instead of
    /// failing.
    /// </summary>
    public static ObjFunIndividualError Find(string name)
    {
        for (int i = 0; i < Options.Count; i++)
            if (Options[i].Name == name)
                return Options[i];
        return Options[0];
    }

    public static ObjFunIndividualError Diff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_DIFF", Functions.Diff);
    public static ObjFunIndividualError AbsDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_ABSDIFF", Functions.AbsDiff);
    public static ObjFunIndividualError RelDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_RELDIFF", Functions.RelDiff);
    public static ObjFunIndividualError RelAbsDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_REALABSDIFF", Functions.RelAbsDiff);
    public static ObjFunIndividualError LogAbsDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_LOGABSDIFF", Functions.LogAbsDiff);
    public static ObjFunIndividualError SquaredDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_SQUAREDDIFF", Functions.SquaredDiff);
    public static ObjFunIndividualError RelSquaredDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_RELDQUAREDDIFF", Functions.RelSquaredDiff);
    public static ObjFunIndividualError MixedAbsDiff = new ObjFunIndividualError("@TR_OBJFUN_IERROR_MIXEDABSDIFF", Functions.MixedAbsDiff);
    public static ObjFunIndividualError Minimize = new ObjFunIndividualError("@TR_OBJFUN_IERROR_MINIMIZE", Functions.Minimize);
    public static ObjFunIndividualError Maximize = new ObjFunIndividualError("@TR_OBJFUN_IERROR_MAXIMIZE", Functions.Maximize);

    public static List<ObjFunIndividualError> Options = new List<ObjFunIndividualError>()
    {
        Diff,
        AbsDiff,
        RelDiff,
        RelAbsDiff,
        LogAbsDiff,
        SquaredDiff,
        RelSquaredDiff,
        MixedAbsDiff,
        Minimize,
        Maximize
    };
    static class Functions
    {
        /// <summary>
        /// v is the current value and t the target, in the order the targets' AddDatapoint passes
        /// them.
        /// </summary>
        public static Func<double, double, double> Diff = (v, t) => (v - t);
        public static Func<double, double, double> AbsDiff = (v, t) => Math.Abs(v - t);
        /// <summary>
        /// Adding 0.001 to the target's magnitude keeps a zero target from dividing by zero: v=2,
        /// t=0 gives 2/0.001 = 2000.
        /// </summary>
        public static Func<double, double, double> RelDiff = (v, t) => (v - t) / (Math.Abs(t) + 0.001);
        public static Func<double, double, double> RelAbsDiff = (v, t) => Math.Abs((v - t) / (Math.Abs(t) + 0.001));
        /// <summary>
        /// Adding 1 before the log makes an exact match give 0 and keeps every result at or above
        /// 0.
        /// </summary>
        public static Func<double, double, double> LogAbsDiff = (v, t) => Math.Log(Math.Abs(v - t) + 1);
        public static Func<double, double, double> SquaredDiff = (v, t) => (v - t) * (v - t);
        /// <summary>
        /// Worked example: v=3, t=2 gives 1/4.001, about 0.25.
        /// </summary>
        public static Func<double, double, double> RelSquaredDiff = (v, t) => (v - t) * (v - t) / (t * t + 0.001);
        /// <summary>
        /// Ignores the target and falls as v grows, staying between 0.5001 and 1.5001: v=0 gives
        /// 1.0001 and v=100 gives 0.7501.
        /// </summary>
        public static Func<double, double, double> Maximize = (v, t) => -Math.Atan(v * 0.01) / Math.PI + 1.0001; //Wolfram Alpha: 1.0001-(1/pi)*arctan(0.01x)
        /// <summary>
        /// The mirror of Maximize: v=100 gives 1.2501 and v=-100 gives 0.7501, so smaller v means
        /// lower error.
        /// </summary>
        public static Func<double, double, double> Minimize = (v, t) => Math.Atan(v * 0.01) / Math.PI + 1.0001; //Wolfram Alpha: 1.0001+(1/pi)*arctan(0.01x)
        /// <summary>
        /// The relative term wins once the target's magnitude exceeds about 1: v=110, t=100 gives
        /// about 0.1, while v=0.5, t=0 gives 0.5.
        /// </summary>
        public static Func<double, double, double> MixedAbsDiff = (v, t) => Math.Min(Math.Abs(v - t), Math.Abs(v - t) / (Math.Abs(t) + 0.001));
    }
}

/// <summary>
/// Reduces the list of point errors from one run to a single number.
/// </summary>
class ObjFunSeriesError
{
    public string Name;
    public Func<List<double>, double> Function;
    public ObjFunSeriesError(string name, Func<List<double>, double> function)
    {
        Name = name;
        Function = function;
    }
    public static ObjFunSeriesError Find(string name)
    {
        for (int i = 0; i < Options.Count; i++)
            if (Options[i].Name == name)
                return Options[i];
        return Options[0];
    }

    public static ObjFunSeriesError AbsAvg = new ObjFunSeriesError("@TR_OBJFUN_SERROR_ABSAVG", Functions.AbsAvg);
    public static ObjFunSeriesError Avg = new ObjFunSeriesError("@TR_OBJFUN_SERROR_AVG", Functions.Avg);
    public static ObjFunSeriesError Last = new ObjFunSeriesError("@TR_OBJFUN_SERROR_LAST", Functions.Last);
    public static ObjFunSeriesError AbsMin = new ObjFunSeriesError("@TR_OBJFUN_SERROR_ABSMIN", Functions.AbsMin);
    public static ObjFunSeriesError AbsMax = new ObjFunSeriesError("@TR_OBJFUN_SERROR_ABSMAX", Functions.AbsMax);
    public static ObjFunSeriesError RootAvg = new ObjFunSeriesError("@TR_OBJFUN_SERROR_ROOTAVG", Functions.RootAvg);

    public static List<ObjFunSeriesError> Options = new List<ObjFunSeriesError>()
    {
        AbsAvg,
        Avg,
        Last,
        AbsMin,
        AbsMax,
        RootAvg
    };
    public static class Functions
    {
        /// <summary>
        /// An empty list gives 0/0, which is NaN for doubles.
        /// </summary>
        public static Func<List<double>, double> Avg = (lst) => lst.Sum() / lst.Count;
        public static Func<List<double>, double> AbsAvg = (lst) => Math.Abs(lst.Sum() / lst.Count);
        /// <summary>
        /// Takes the root of the summed errors, then divides by the count: [4,4,4,4] gives
        /// sqrt(16)/4 = 1.
        /// </summary>
        public static Func<List<double>, double> RootAvg = (lst) => Math.Sqrt(Math.Abs(lst.Sum())) / lst.Count;
        /// <summary>
        /// Last, AbsMin and AbsMax throw on an empty list.
        /// </summary>
        public static Func<List<double>, double> Last = (lst) => lst[lst.Count - 1];
        public static Func<List<double>, double> AbsMin = (lst) => Math.Abs(lst.Min());
        public static Func<List<double>, double> AbsMax = (lst) => Math.Abs(lst.Max());
    }
}

static class ObjFunError
{
    //This class parameterizes the total error as a combination of a function for the points in a series
    //and a function for the difference between two values in a single point
    public static bool Find(string name, out (string MasterError, ObjFunSeriesError SerieError, ObjFunIndividualError IndividualError) output)
    {
        for (int i = 0; i < Options.Count; i++)
            if (Options[i].Item1 == name)
            {
                output = Options[i];
                return true;
            }
        output = Options[0];
        return false;
    }
    /// <summary>
    /// Item1 is the translation key stored in FunctionString, and a position in this list is the
    /// index SetErrorFunction takes.
    /// </summary>
    public static List<(string MasterError, ObjFunSeriesError SerieError, ObjFunIndividualError IndividualError)> Options = new List<(string, ObjFunSeriesError, ObjFunIndividualError)>()
    {
        ("@TR_OBJFUN_MIXEDERROR_RELSQUAREDIFF", ObjFunSeriesError.RootAvg, ObjFunIndividualError.RelSquaredDiff),
        ("@TR_OBJFUN_MIXEDERROR_ABSSQUAREDIFF", ObjFunSeriesError.RootAvg, ObjFunIndividualError.SquaredDiff),
        ("@TR_OBJFUN_MIXEDERROR_DONOTEXCEED", ObjFunSeriesError.AbsMax, ObjFunIndividualError.RelDiff),
        ("@TR_OBJFUN_MIXEDERROR_DONOTGOBELOW", ObjFunSeriesError.AbsMin, ObjFunIndividualError.RelDiff),
        ("@TR_OBJFUN_MIXEDERROR_MAXIMIZE", ObjFunSeriesError.Avg, ObjFunIndividualError.Maximize),
        ("@TR_OBJFUN_MIXEDERROR_MINIMIZE", ObjFunSeriesError.Avg, ObjFunIndividualError.Minimize)
    };
}
