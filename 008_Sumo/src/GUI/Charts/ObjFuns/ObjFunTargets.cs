/*
 * Two target kinds for objective-function entries: a fixed number and a recorded time series. Each
 * one turns the entry's current value into point errors in entry.Values through the entry's
 * ErrorCalc, redraws the entry's target line when one exists, and produces a save string. The
 * series target also writes its points to a binary file and deletes it from the project data
 * folder on Dispose. Its cursor (_index, _lastData, _lastTime) carries over between AddDatapoint
 * calls, and Reset rewinds it for a new run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sumo.GUI.Charts.Timecharts.CustomCharts;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using AlriBex.Support;

namespace Sumo.GUI.Charts.ObjFuns;

class ObjFunConstantTarget : IObjFunTarget
{
    private double _d;

    /// <summary>
    /// A constant has no per-run state to rewind.
    /// </summary>
    public void Reset()
    {
    }

    public ObjFunConstantTarget(double d)
    {
        _d = d;
    }

    public double GetCurrentValue()
    {
        return _d;
    }

    public string GetSaveString(IStringBuilder s)
    {
        // The save string is just the number; series targets prefix theirs with 'S'.
        return SumoConverter.ToString(_d);
    }

    public string GetCellText(ObjFunEntry entry)
    {
        // Maximize and minimize ignore the target, so the cell shows the mode's name instead of a
        // number.
        if (entry.ErrorCalc == ObjFunIndividualError.Maximize)
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_MAXIMIZE");
        if (entry.ErrorCalc == ObjFunIndividualError.Minimize)
            return LanguageSupport.Instance().Translate("@TR_OUTPUTSETUP_OBJFUN_MENUITEM_MINIMIZE");

        // _d is held in code units and converted to the entry's display unit.
        return SumoConverter.ToString(UnitConverter.MasterInstance.FromInCode(_d, entry.CurrentUnit, entry.InCodeUnit));
    }

    public void AddDatapoint(ObjFunEntry entry)
    {
        entry.Values.Add(entry.ErrorCalc.Function(entry.Value, _d));
    }

    public void UpdateTargetLine(ObjFunEntry entry)
    {
        var (p, l) = entry.TargetLine;
        if (p == null && l == null)
            return;

        entry.TargetLine.Item2.Points.Clear();
        // Samples every DataComm step from 0 to StopTime; for example, StopTime 10 and DataComm 2
        // give points at 0, 2, 4, 6, 8 and 10.
        for (double time = 0; time <= GSE.Simulate.StopTime; time += GSE.Simulate.DataComm)
            entry.TargetLine.Item2.Points.Add(new PointD(time, _d));
    }

    public void Dispose() { }
}

class ObjFunSeriesTarget : IObjFunTarget
{
    List<PointD> _values;
    int _index;
    double _lastData;
    long _lastTime;
    string _name;
    string _fileName;
    public ObjFunSeriesTarget(TimeLine tl, string nativeUnit)
    {
        // A random name gives each series target its own data file.
        _fileName = Path.GetRandomFileName() + ".blst";
        _name = tl.FormattedName;
        //This is needed as the timechart time series might require conversions from page unit (i.e. m3) to native (i.e. gal)
        _values = new List<PointD>(tl.Points.Count);
        for (var item = tl.Points.Start; item != null; item = item.Next)
            _values.Add(new PointD(item.Value.X,
                UnitConverter.MasterInstance.ToInCode(item.Value.Y, tl.UnitConversion.InCodeUnit, nativeUnit)));
    }

    public ObjFunSeriesTarget(string code)
    {
        var index = code.IndexOf('|');
        _fileName = code.Substring(1, index - 1);
        _name = code.Substring(index + 1);
        try
        {
            var lst = BinaryListLoader.Load(GSE.Project.ProjectDataPath, _fileName);
            _values = new List<PointD>(lst[0].Count);
            // List 0 holds times and list 1 holds values, matching the write order in
            // GetSaveString.
            for (int i = 0; i < lst[0].Count; i++)
                _values.Add(new PointD(lst[0][i], lst[1][i]));
        }
        catch (Exception e)
        {
            // On any load failure the series is empty, so AddDatapoint adds nothing, and the cell
            // shows the error name.
            GSE.Logger.LogException(e);
            _values?.Clear();
            _values ??= new List<PointD>();
            _name = "ERROR: failed to load!";
        }
    }

    public void Reset()
    {
        _index = 0;
        _lastData = 0;
        _lastTime = 0;
    }

    public string GetSaveString(IStringBuilder s)
    {
        // Registers the file with the builder and rewrites it on every save as two equal-size
        // lists: the times, then the values.
        s.IncludeFile(_fileName);

        using (var saver = new BinaryListSaver(GSE.Project.GetSavingPath(), _fileName))
        {
            int size = _values.Count;
            saver.WriteListSize(size);
            for (int i = 0; i < size; i++)
                saver.WriteElement(_values[i].X); //Time
            saver.WriteListSize(size);
            for (int i = 0; i < size; i++)
                saver.WriteElement(_values[i].Y); //Value
        }

        return 'S' + _fileName + "|" + _name;
    }

    public string GetCellText(ObjFunEntry entry)
    {
        return _name;
    }

    //Called at every iteration to compare the data in the reference slot vs the logged series
    //During logging we might miss points in the curve as the logging is done every DataComm and not at every
    //targetdata value. Therefore we need to interpolate by need.
    public void AddDatapoint(ObjFunEntry entry)
    {
        // Targets before now are interpolated linearly between the previous call and now. A target
        // exactly at now uses the current value, and later ones wait for a later call. Example:
        // previous call at 1000 ms with value 4, now 2000 ms with value 8, target at 1500 ms:
        // interp is 0.5, giving 6.
        long now = GSE.Engine.GetCurrentSimTimeInMs();
        while (_index < _values.Count)//When a problem occurs, the optimization might allow the clock to lag
        {
            if (_values[_index].X < now)
            {
                var interp = (_values[_index].X - _lastTime) / (double)(now - _lastTime);
                var interpolated = interp * entry.Value + (1 - interp) * _lastData;
                entry.Values.Add(entry.ErrorCalc.Function(interpolated, _values[_index].Y));
                _index++;
                continue;
            }
            if (_values[_index].X == now)
            {
                entry.Values.Add(entry.ErrorCalc.Function(entry.Value, _values[_index].Y));
                _index++;
            }
            break;
        }
        // Remembered so the next call can interpolate targets that fall between the two calls.
        _lastData = entry.Value;
        _lastTime = now;
    }

    public void UpdateTargetLine(ObjFunEntry entry)
    {
        var (p, l) = entry.TargetLine;
        if (p == null && l == null)
            return;

        // The line is rebuilt from the stored points, which are already in the entry's native
        // unit.
        entry.TargetLine.Item2.Points.Clear();
        foreach (var item in _values)
            entry.TargetLine.Item2.Points.Add(item);
    }

    public void Dispose()
    {
        //Delete created files
        var file = Path.Combine(GSE.Project.ProjectDataPath, _fileName);
        if (SumoFileHandler.Exists(file))
            SumoFileHandler.Delete(file);
    }
}
