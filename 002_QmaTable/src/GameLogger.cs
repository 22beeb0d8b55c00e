/*
 * Keeps a bounded in-memory list of recent tagged log lines while passing the same messages to
 * Unity's console. Each *Section method builds a LogLine, hands it to InsertLog and then prints
 * through Debug. InsertLog and the readers GetLogCounter and GetLogBuffer all lock the shared
 * list. Because the logging methods and SetLogBuffMax carry Conditional attributes, calls to them
 * are removed at compile time unless the calling code defines DEBUG or DEBUG_GAME_LOGGER.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GameLogger
{

    public class LogLine
    {
        public LogType logType;
        public string section;
        public string message;
        public LogLine( LogType _logType, string _section, string _message )
        {
            this.logType = _logType;
            this.section = _section;
            this.message = _message;
        }
    }

    /// <summary>
    /// Ordered oldest first, and also used as the lock object that guards all three static fields.
    /// </summary>
    static List<LogLine> s_LogBuff = new List<LogLine>();
    /// <summary>
    /// Total lines ever inserted, so it keeps growing after old lines are dropped from the buffer.
    /// </summary>
    static ulong s_LogCount = 0L;
    /// <summary>
    /// Default cap, which stays at 100 in builds where SetLogBuffMax calls are compiled away.
    /// </summary>
    static uint s_MaxLogBuff = 100;

    [RuntimeInitializeOnLoadMethod]
    static void OnRuntimeMethodLoad()
    {
    }

    /// <summary>
    /// Appends, then evicts at most one oldest entry; e.g. with a cap of 100, the 101st insert
    /// removes index 0 and leaves 100 lines with the counter at 101. With a cap of 0, every new
    /// line is removed at once.
    /// </summary>
    static void InsertLog(LogLine log)
    {
        lock (s_LogBuff)
        {
            s_LogBuff.Add( log );
            if ( s_LogBuff.Count > s_MaxLogBuff )
            {
                s_LogBuff.RemoveAt( 0 );
            }
            s_LogCount++;
        }
    }



    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void Log( object message, UnityEngine.Object context = null )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogSection( string section, object message, UnityEngine.Object context = null )
    {
        // A null message throws here, so nothing is buffered or printed.
        InsertLog( new LogLine( LogType.Log, section, message.ToString() ) );
        Debug.Log( message, context );
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogFormat( string format, params object[] args )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogWarning( object message, UnityEngine.Object context = null )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogWarningSection( string section, object message, UnityEngine.Object context = null )
    {
        InsertLog( new LogLine( LogType.Warning, section, message.ToString() ) );
        Debug.LogWarning( message, context );
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogWarningFormat( string format, params object[] args )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogError( object message, UnityEngine.Object context = null )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogErrorSection( string section, object message, UnityEngine.Object context = null )
    {
        InsertLog( new LogLine( LogType.Error, section, message.ToString() ) );
        Debug.LogError( message, context );
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogErrorFormat( string format, params object[] args )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogException( Exception e, UnityEngine.Object context = null )
    {
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void LogExceptionSection( string section, Exception e, UnityEngine.Object context = null )
    {
        // Stores the exception's full ToString text, stack trace included, rather than only its
        // message.
        InsertLog( new LogLine( LogType.Exception, section, e.ToString() ) );
        Debug.LogException( e, context );
    }

    [DebuggerHidden]
    [Conditional( "DEBUG_GAME_LOGGER" )]
    [Conditional( "DEBUG" )]
    public static void SetLogBuffMax( uint logmax )
    {
        lock (s_LogBuff)
        {
            s_MaxLogBuff = logmax;
            // Trims oldest-first when the cap is lowered below the current count.
            while (s_LogBuff.Count > s_MaxLogBuff)
            {
                s_LogBuff.RemoveAt( 0 );
            }
        }
    }

    [DebuggerHidden]
    public static ulong GetLogCounter()
    {
        lock (s_LogBuff)
        {
            return s_LogCount;
        }
    }
    [DebuggerHidden]
    public static List<LogLine> GetLogBuffer()
    {
        lock (s_LogBuff)
        {
            List<LogLine> ret = new List<LogLine>( s_LogBuff.Count );
            for (int i = 0; i < s_LogBuff.Count; i++)
            {
                ret.Add( s_LogBuff[i] );
            }
            return ret;
        }
    }
}
