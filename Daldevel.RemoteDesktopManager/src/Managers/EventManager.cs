/*
 * Each entry has up to three events (before connect, after connect, connection init), and each can
 * carry a message and a program. The public ExecuteOn methods hand one event and its name to
 * Execute. Execute replaces the entry's variables through VariableManager, shows the message, then
 * starts the program. It returns true when there is nothing to run, so callers can treat a missing
 * event as success. ContainsRiskyEvent and CheckEventSecurityWarning share GetEvents and IsRisky
 * to find the events that start a program.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Runs an entry's events: each shows its message and runs its program, with the entry's
    /// variables replaced. An event that runs a program is risky.
    /// </summary>
    public static class EventManager
    {
        /// <summary>
        /// Warns the user, naming the programs, when the entry's events run programs.
        /// </summary>
        public static void CheckEventSecurityWarning(ConnectionEngine engine, Connection connection)
        {
            // Nothing is shown when no event has a program.
            if (ContainsRiskyEvent(connection))
            {
                // Program and arguments are shown as stored, before any variable is replaced. Trim
                // drops the trailing space when Arguments is empty, so "ssh" with no arguments
                // gives "ssh".
                var programs = GetEvents(connection).Where(IsRisky).Select(e => $"{e.Program} {e.Arguments}".Trim());
                // The list is wrapped in newlines so it stands on lines of its own inside the
                // message.
                UIService.ShowMessage(string.Format(MsgResources.TheEntryXRunsProgramsOnItsEventsY, connection.Name, Environment.NewLine + string.Join(Environment.NewLine, programs) + Environment.NewLine));
            }
        }

        public static bool ContainsRiskyEvent(Connection connection)
        {
            // An entry whose Events is null yields no events here, so the answer is false.
            return GetEvents(connection).Any(IsRisky);
        }

        public static bool ExecuteOnAfterConnect(ConnectionEngine engine, Connection connection)
        {
            // The null-conditional passes null for an entry without events, and Execute treats
            // that as success.
            return Execute(engine, connection, connection.Events?.AfterConnect, nameof(ConnectionEvents.AfterConnect));
        }

        /// <summary>
        /// Runs the before-connect event; the user's comment, when given, goes to the connection
        /// log first.
        /// </summary>
        public static bool ExecuteOnBeforeConnect(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            // The comment is logged before Execute runs, so it is recorded even when the event is
            // missing or its program fails.
            if (!string.IsNullOrEmpty(prompt?.Comment))
            {
                engine.DataSource.AddConnectionLog(connection, nameof(ConnectionEvents.BeforeConnect), prompt.Comment);
            }

            return Execute(engine, connection, connection.Events?.BeforeConnect, nameof(ConnectionEvents.BeforeConnect));
        }

        public static bool ExecuteOnConnectionInit(ConnectionEngine engine, Connection connection)
        {
            return Execute(engine, connection, connection.Events?.ConnectionInit, nameof(ConnectionEvents.ConnectionInit));
        }

        private static ConnectionEvent[] GetEvents(Connection connection)
        {
            var events = connection.Events;
            // The order is before, after, then init, with null events dropped, so the array holds
            // zero to three items.
            return events == null ? new ConnectionEvent[0] : new[] { events.BeforeConnect, events.AfterConnect, events.ConnectionInit }.Where(e => e != null).ToArray();
        }

        private static bool IsRisky(ConnectionEvent connectionEvent)
        {
            // A program made only of whitespace counts as no program.
            return !string.IsNullOrWhiteSpace(connectionEvent.Program);
        }

        /// <summary>
        /// False when the program cannot be started or, waited for, exits with a non-zero code;
        /// the failure is logged.
        /// </summary>
        private static bool Execute(ConnectionEngine engine, Connection connection, ConnectionEvent connectionEvent, string eventName)
        {
            if (connectionEvent == null)
            {
                return true;
            }

            if (!string.IsNullOrEmpty(connectionEvent.Message))
            {
                UIService.ShowMessage(VariableManager.ReplaceVariables(engine, connectionEvent.Message, connection, 0));
            }

            // An event with a message but no program ends here as a success.
            if (!IsRisky(connectionEvent))
            {
                return true;
            }

            // The replaced arguments fall back to an empty string when replacement gives null.
            // UseShellExecute false starts the program file directly rather than through the
            // shell.
            var startInfo = new ProcessStartInfo(VariableManager.ReplaceVariables(engine, connectionEvent.Program, connection, 0), VariableManager.ReplaceVariables(engine, connectionEvent.Arguments, connection, 0) ?? string.Empty)
            {
                UseShellExecute = false
            };
            try
            {
                using (var process = Process.Start(startInfo))
                {
                    // Without WaitForExit the method returns true as soon as the program has
                    // started, and the exit code is never read.
                    if (connectionEvent.WaitForExit)
                    {
                        process.WaitForExit();
                        // Any non-zero exit code is logged with the event and entry names and
                        // reported as false.
                        if (process.ExitCode != 0)
                        {
                            LogManager.LogSilentError(string.Format(MsgResources.TheEventXOfEntryYFailedZ, eventName, connection.Name, string.Format(MsgResources.TheProgramExitedWithCodeX, process.ExitCode)));
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // A failure to start, such as a program that cannot be found, is logged here and
                // becomes false rather than reaching the caller.
                LogManager.LogSilentError(string.Format(MsgResources.TheEventXOfEntryYFailedZ, eventName, connection.Name, ex.Message));
                return false;
            }
        }
    }
}
