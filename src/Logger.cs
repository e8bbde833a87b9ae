/*
 * Filters messages by level and hands each kept message, as a LogRecord, to an output delegate. By
 * default that delegate writes to the console and can also append to a file. Each public level
 * method checks the level first and then calls Write. Write checks the level again under syncRoot,
 * builds the record with a StackFrame, and calls the delegate. Any exception from that step is
 * caught and printed to the console. The LogFile, Level and Output setters take the same lock and
 * then log an Info message about the change.
 */
using System;
using System.Diagnostics;

using System.IO;




namespace App
{
    public class Logger
    {

            /// <summary>
            /// The logFile and level fields are volatile because the getters and the early checks
            /// in the level methods read them without taking the lock.
            /// </summary>
            private volatile string logFile;

            private volatile LogLevel level;

            /// <summary>
            /// The delegate receives the record and the current log file path. It may be called
            /// with a null path.
            /// </summary>
            private Action<LogRecord, string> output;

            private object syncRoot;

            public Logger()
                : this((LogLevel)Numbers.GetConstant(1600), null, null)
            {
            }

            public Logger(LogLevel level)
                : this(level, null, null)
            {
            }

            public Logger(LogLevel level, string logFile, Action<LogRecord, string> output)
            {
                this.level = level;
                this.logFile = logFile;
                // A null output is replaced by DefaultOutput, here and in the Output setter, so
                // Write can always call the field.
                this.output = output != null ? output : new Action<LogRecord, string>(DefaultOutput);
                this.syncRoot = new object();
            }

            public string LogFile
            {
                get
                {
                    return this.logFile;
                }
                set
                {
                    lock (this.syncRoot)
                    {
                        this.logFile = value;
                        // Info takes syncRoot again inside Write. Monitor locks are re-entrant, so
                        // the same thread does not block itself.
                        this.Info(string.Format(EmbeddedStrings.ReadString(3955), this.logFile));
                    }
                }
            }

            public LogLevel Level
            {
                get
                {
                    return this.level;
                }
                set
                {
                    lock (this.syncRoot)
                    {
                        this.level = value;
                        this.Info(string.Format(EmbeddedStrings.ReadString(4070), this.level));
                    }
                }
            }

            public Action<LogRecord, string> Output
            {
                get
                {
                    return this.output;
                }
                set
                {
                    lock (this.syncRoot)
                    {
                        this.output = value != null ? value : new Action<LogRecord, string>(DefaultOutput);
                        this.Info(EmbeddedStrings.ReadString(4171));
                    }
                }
            }

            /// <summary>
            /// Each record always goes to the console. It is appended to the file only when the
            /// path is non-null and longer than a constant from Numbers.
            /// </summary>
            private static void DefaultOutput(LogRecord record, string logFile)
            {
                var text = record.ToString();
                Console.WriteLine(text);

                if (logFile != null)
                {
                    if (logFile.Length > Numbers.GetConstant(1528))
                    {
                        AppendToFile(text, logFile);
                    }
                }
            }

            /// <summary>
            /// The level can change between a public method's unlocked check and this point, so the
            /// comparison is repeated under the lock. A message whose level is below the current
            /// level is dropped.
            /// </summary>
            private void Write(string message, LogLevel messageLevel)
            {
                lock (this.syncRoot)
                {
                    if (this.level > messageLevel)
                    {



                        return;
                    }

                    LogRecord record = null;
                    try
                    {
                        // The frame's skip count and its file-information flag both come from
                        // Numbers constants.
                        record = new LogRecord(messageLevel, new StackFrame(Numbers.GetConstant(1532), (Numbers.GetConstant(1536)) != 0), message);
                        this.output(record, this.logFile);
                    }
                    catch (Exception ex)
                    {
                        // When building the record or calling the output throws, the exception
                        // message is printed to the console at a fixed level and is not rethrown,
                        // so logging never ends the caller's operation.
                        record = new LogRecord((LogLevel)Numbers.GetConstant(1540), new StackFrame(Numbers.GetConstant(1544), (Numbers.GetConstant(1548)) != 0), ex.Message);
                        Console.WriteLine(record.ToString());
                    }
                }
            }

            /// <summary>
            /// The file is opened for each call, and disposing the writer closes it after the
            /// single line is written. The append flag comes from a Numbers constant.
            /// </summary>
            private static void AppendToFile(string text, string path)
            {
                using (StreamWriter writer = new StreamWriter(path, (Numbers.GetConstant(1552) != 0)))
                {
                    TextWriter syncWriter = TextWriter.Synchronized(writer);

                    {
                        syncWriter.WriteLine(text);
                    }
                }
            }

            /// <summary>
            /// Returning before Write skips taking the lock and building the StackFrame for
            /// messages that would be filtered out.
            /// </summary>
            public void Debug(string message)
            {
                if ((int)this.level > Numbers.GetConstant(1556))
                {



                    return;
                }

                this.Write(message, (LogLevel)Numbers.GetConstant(1560));
            }

            public void Trace(string message)
            {
                if ((int)this.level > Numbers.GetConstant(1564))
                {



                    return;
                }

                this.Write(message, (LogLevel)Numbers.GetConstant(1568));
            }

            /// <summary>
            /// There is no early check here, but Write still compares the passed level against the
            /// current one.
            /// </summary>
            public void Always(string message)
            {
                this.Write(message, (LogLevel)Numbers.GetConstant(1572));
            }

            public void Warn(string message)
            {
                if ((int)this.level > Numbers.GetConstant(1576))
                {



                    return;
                }

                this.Write(message, (LogLevel)Numbers.GetConstant(1580));
            }

            public void Error(string message)
            {
                if ((int)this.level > Numbers.GetConstant(1584))
                {



                    return;
                }

                this.Write(message, (LogLevel)Numbers.GetConstant(1588));
            }

            public void Info(string message)
            {
                if ((int)this.level > Numbers.GetConstant(1592))
                {



                    return;
                }

                this.Write(message, (LogLevel)Numbers.GetConstant(1596));
            }
    }
}
