using UnityEngine;
using System.Diagnostics;

//the creation of this class was entirely unnecessary, sure. It simply provides 
//[Conditional("UNITY_EDITOR")]. Oh well now we can use Logger.Log
public static class Logger {

    /// <summary>
    /// Outside the editor the call, including building its argument, is removed entirely.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public static void Log(string logMsg)
    {
        UnityEngine.Debug.Log(logMsg);
    }   
}
