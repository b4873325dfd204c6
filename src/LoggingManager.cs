/*
 * Keeps a static in-memory list of log lines shared across instances and scenes. The two-argument
 * overload prefixes the log type, giving for example "Error: text".
 */
using System.Collections.Generic;
using UnityEngine;

public class LoggingManager : MonoBehaviour
{
    private static List<string> _listLogs = new List<string>();

    public static List<string> ListLogs
    {
        get { return _listLogs; }
    }

    public static void AddLog(string message)
    {
        _listLogs.Add(message);
    }


    public static void AddLog(LogType logType, string message)
    {
        _listLogs.Add(logType + ": " + message);
    }
}
