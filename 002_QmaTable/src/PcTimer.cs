/*
 * Start, Checkpoint and End carry Conditional attributes, so calls to them are compiled in only
 * when DEBUG, DEVELOP or DEBUG_PC is defined.
 */
using UnityEngine;
using QmaTableTypes;
using QmaEnums;
using System.Diagnostics;
/// <summary>
/// PC用処理負荷簡易計測
/// </summary>
public class PcTimer
{
    [Conditional("DEBUG"),Conditional("DEVELOP"),Conditional("DEBUG_PC")]
    public void Start(string _name)
    {
    }

    [Conditional("DEBUG"), Conditional("DEVELOP"), Conditional("DEBUG_PC")]
    public void Checkpoint(string _name)
    {
    }

    [Conditional("DEBUG"), Conditional("DEVELOP"), Conditional("DEBUG_PC")]
    public void End()
    {
    }
}
