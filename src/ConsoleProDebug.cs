/*
 * Writes log messages with a trailing CPAPI JSON suffix that names a filter or a watch for a
 * console that reads it. Clear has no body.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
public static class ConsoleProDebug
{
    public static void Clear()
    {
    }

    public static void LogToFilter(string inLog, string inFilterName)
    {
        Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" " + "\"name\":\"" + inFilterName + "\"}");
    }

    public static void Watch(string inName, string inValue)
    {
        Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" " + "\"name\":\"" + inName + "\"}");
    }
}
