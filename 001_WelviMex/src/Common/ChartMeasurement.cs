/*
 * Holds the state of one chart measurement: the chart, its morphing, relative field size, file
 * names for export and measurement, and print and measure status with times. Setting
 * TimeOfLastPrint also marks the chart printed, and setting IsMeasured stamps the read-only
 * TimeOfMeasure.
 */
using System;
using System.Runtime.Serialization;

using WelviMex.Basic;
using WelviMex.ProfilerBasic;

namespace WelviMex.Common
{
[Serializable]
public class ChartMeasurement : EdlObject
{
    Morphing morph = new Morphing ();
    double fieldSizeRel = 0.64;
    bool 
        isPrinted,
        isRawMeasurement;

    EdlChart chart;
    DateTime timeOfLastPrint;

    string 
        fileNameChartExport,
        fileNameMeasure;

    DateTime timeOfMeasure;
    bool isMeasured;

    public EdlChart Chart { get => chart; set => chart = value; }
    public Morphing Morph { get => morph; set => morph = value; }
    public double FieldSizeRel { get => fieldSizeRel; set => fieldSizeRel = value; }
    public bool IsPrinted { get => isPrinted; set => isPrinted = value; }
    public DateTime TimeOfLastPrint 
    { 
        get => timeOfLastPrint; 
        set 
        { 
            timeOfLastPrint = value; 
            // Recording a print time implies a print, and this setter cannot clear IsPrinted.
            IsPrinted = true; 
        } 
    }

    public string FileNameChartExport { get => fileNameChartExport; set => fileNameChartExport = value; }
    public string FileNameMeasure { get => fileNameMeasure; set => fileNameMeasure = value; }
    public bool IsRawMeasurement { get => isRawMeasurement; set => isRawMeasurement = value; }
    public DateTime TimeOfMeasure => timeOfMeasure;
    public bool IsMeasured 
    { 
        get => isMeasured; 
        set 
        { 
            isMeasured = value; 
            // The time is stamped on every assignment, also when the flag is set to false.
            timeOfMeasure = DateTime.Now; 
        } 
    }

    /// <summary>
    /// This runs before stored fields are applied, so a stored isRawMeasurement replaces this
    /// default when one is present.
    /// </summary>
    [OnDeserializing]
    void SetDefaults (StreamingContext sc)
    {
        isRawMeasurement = false;
    }
}
}
