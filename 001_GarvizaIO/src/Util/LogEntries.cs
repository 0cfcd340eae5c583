/*
 * Keeps a process-wide log. A lazily created singleton stores each entry at or above LogLevel in
 * Logs and raises LogAdded for it.
 */
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Garviza.IO.Util
{
    public class LogEntries
    {
        private static LogEntries instance = null;
        private static readonly object SingletonLock = new object();

        public static LogEntries Instance
        {
            get
            {
                // The check is repeated inside the lock, so two threads arriving together create
                // only one instance.
                if (instance == null)
                {
                    lock (SingletonLock)
                    {
                        if (instance == null)
                        {
                            instance = new LogEntries();
                        }
                    }
                }

                return instance;
            }
        }

        public List<Logentry> Logs { get; set; }

        public LogLevel LogLevel { get; set; }

        private LogEntries()
        {
            Logs = new List<Logentry>();
            // With the default level debug, only levels whose enum value is below debug are
            // dropped.
            LogLevel = LogLevel.debug;
        }

        public event LogDelegate LogAdded;

        public void log(LogLevel level, string message)
        {
            // The filter compares enum values, so the order of the LogLevel members decides which
            // messages pass.
            if (level < LogLevel)
            {
                return;
            }
            var entry = new Logentry(DateTime.Now, level, message);
            // The lock covers only adding. Code that reads or enumerates Logs while others log
            // would need to lock the same list.
            lock (Logs)
            {
                Logs.Add(entry);
            }
            // LogAdded is raised outside the lock, on the thread that logged.
            LogAdded?.Invoke(entry);
        }
    }

    public class Logentry
    {
        public DateTime Time { get; }
        public LogLevel Level { get; }
        public string Message { get; }

        public Logentry(DateTime time, LogLevel level, string message)
        {
            Time = time;
            Level = level;
            Message = message;
        }

        public override string ToString()
        {
            // The time uses the current culture's default format, followed by tab-separated level
            // and message.
            return this.Time + "\t" + Level + "\t" + Message;
        }
    }
}
