/*
 * Receives argument strings, either from a named pipe that other launches of the program send to
 * or from direct calls, and turns them into a queue of Command objects that it runs against
 * delegates the UI supplies. AddCommands splits a protocol-prefixed string into a command name and
 * query string, or recognises a .canar file path, and adds the matching Command. ProcessCommands
 * takes a snapshot of the unprocessed commands, runs them in order, and then prunes the finished
 * ones. Commands that need the UI stop a run while Owner is null and stay queued for a later call.
 * The flag _currentCallFailed is shared by every step and decides how CallbackLog records the call
 * once at least one command has run.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Web;
using System.Windows;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.Utilities.ProcessCommunication;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;

namespace CommandAutomation
{
    public class CommandAutomationProvider
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every step below writes to both Logger and this logger. The messages written here are
        /// sometimes shorter and leave out details such as destinations.
        /// </summary>
        private static readonly ILog CallbackLogger = CallbackLog.Logger;
        /// <summary>
        /// Static, but assigned in the instance constructor, so each new provider replaces it with
        /// a fresh pipe on the name "Canister".
        /// </summary>
        private static NamedPipe<string> s_argumentsPipe = null;
        /// <summary>
        /// Backing field for Instance, created on first read.
        /// </summary>
        private static CommandAutomationProvider s_commandAutomation = null;
        /// <summary>
        /// One-second timer used only when CrashApplicationDelegate is null. CrashApplication
        /// starts it, and CrashTimer_Elapsed stops it before crashing, so it fires once.
        /// </summary>
        private readonly System.Timers.Timer _crashTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// Cancelled by SignalAppShutdown. Its token is handed to the archive, retrieve and tape
        /// delegates.
        /// </summary>
        private readonly CancellationTokenSource _appShutdownCts = new CancellationTokenSource();
        /// <summary>
        /// Tracks whether the current command call has failed at any point during processing.
        /// Set to false at the start of each command call, and set to true if any error occurs.
        /// This flag is used in ProcessCommands() to determine whether to record a failed call in CallbackLog.
        /// </summary>
        private bool _currentCallFailed = false;
        /// <summary>
        /// Lets one ProcessCommands run at a time, so that no command is taken by two runs while one awaits it.
        /// </summary>
        private readonly SemaphoreSlim _processingCommands = new SemaphoreSlim(1, 1);

        /// <summary>
        /// CancellationToken that is cancelled when the application is shutting down.
        /// Used to interrupt blocking operations like SDK operations during shutdown.
        /// </summary>
        public CancellationToken AppShutdownToken => _appShutdownCts.Token;

        /// <summary>
        /// Signals that the application is shutting down.
        /// This will cause CancellationToken passed to SDK operations to be cancelled.
        /// </summary>
        public void SignalAppShutdown()
        {
            // Cancel on a disposed source throws ObjectDisposedException; that case is ignored, so
            // shutdown can be signalled at any time.
            try
            {
                // Checking first makes repeated calls do nothing after the first cancel.
                if (!_appShutdownCts.IsCancellationRequested)
                {
                    _appShutdownCts.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                // Already disposed, nothing to do
            }
        }

        /// <summary>
        /// While this is null, ProcessCommands stops at the first UICommand and leaves it and
        /// everything after it queued.
        /// </summary>
        public DependencyObject Owner;
        /// <summary>
        /// Receives false for a quit and true for a restart. When it is null, QuitApplication and
        /// RestartApplication shut the application down themselves.
        /// </summary>
        public Action<bool> CloseApplicationDelegate;
        public Action CrashApplicationDelegate;
        public Action ThrowSentryExceptionDelegate;
        public Action ActivateWindowDelegate;
        /// <summary>
        /// The task's bool result reports success; false marks the current call as failed.
        /// </summary>
        public Func<string, Task<bool>> ActivateLicenseDelegate;
        public Func<string, Task<bool>> ActivateOfflineDelegate;
        public Func<Task<bool>> DeactivateLicenseDelegate;
        public Action CheckForUpdatesDelegate;
        /// <summary>
        /// Takes the source paths, two optional strings from the command (null when absent) and
        /// AppShutdownToken. The delegate is run through the dispatcher, and its bool result sets
        /// the failure flag.
        /// </summary>
        public Func<string[], string, string, CancellationToken, Task<bool>> AddArchiveDelegate;
        public Func<string[], string, string, CancellationToken, Task<bool>> AddRetrieveDelegate;
        public Func<string, CancellationToken, Task<bool>> GetTapesDelegate;

        /// <summary>
        /// Guarded by locking on the list itself. Single commands are appended, while ACTIONS
        /// batches are inserted at the front. Processed items are removed only at the end of
        /// ProcessCommands, so they can sit in the list for a while marked Processed.
        /// </summary>
        private readonly List<Command> _commands;

        /// <summary>
        /// Window in which the same argument text arriving again on the pipe is dropped. For
        /// example, "x/" at 0 ms and "x" at 300 ms normalise to the same text, so the second is
        /// ignored; at 600 ms it would be accepted.
        /// </summary>
        private const int DEBOUNCE_MS = 500;
        private string _lastArguments = string.Empty;
        private DateTime _lastArgumentsTime = DateTime.MinValue;

        #region Command Provider

        /// <summary>
        /// Creating the provider starts the pipe server, so the first read of Instance also begins
        /// listening for arguments.
        /// </summary>
        public static CommandAutomationProvider Instance
        {
            get
            {
                if (s_commandAutomation == null) s_commandAutomation = new CommandAutomationProvider();
                return s_commandAutomation;
            }
        }

        /// <summary>
        /// Returns true if there's a pending activation command (ActivateLicense or ActivateOffline).
        /// Used by UI to prevent interrupting a pending license operation.
        /// </summary>
        public bool HasPendingActivationCommand
        {
            get
            {
                lock (_commands)
                {
                    // Counts only unprocessed items, because processed ones may still be in the
                    // list until ProcessCommands prunes them.
                    return _commands.Any(c => !c.Processed && 
                        (c is ActivateLicense || c is ActivateOffline));
                }
            }
        }

        public CommandAutomationProvider()
        {
            _commands = new List<Command>();
            _crashTimer.Elapsed += CrashTimer_Elapsed;

            // Uses the same name that SendArgumentsToRunningInstance sends to, so a later launch
            // can hand its arguments to this one.
            s_argumentsPipe = new NamedPipe<string>("Canister");
            // The handler is attached before Start, so it is in place before the pipe begins
            // taking requests.
            s_argumentsPipe.OnRequest += ArgumentsPipe_OnRequest;
            s_argumentsPipe.Start();
        }

        private void CrashTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the one-second interval fires only once.
            _crashTimer.Stop();

            if (CrashApplicationDelegate != null)
            {
                // Runs the delegate on the UI thread without waiting; if Application.Current is
                // null, nothing happens.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CrashApplicationDelegate.Invoke();
                }));
            }
            else
            {
                // The timer would swallow an exception thrown here; one on a thread of its own ends the process.
                new Thread(() => throw new Exception("Test Crash")).Start();
            }
        }

        /// <summary>
        /// Turns one raw argument string into queued commands while holding the queue lock. Empty
        /// or whitespace input is ignored and does not touch CallbackLog. A path ending in .canar
        /// becomes ActivateOffline, and a string starting with the protocol prefix is split into a
        /// command name and a query. Anything else only marks the call as failed. Each non-blank
        /// call begins a new CallbackLog request and resets _currentCallFailed, so failures from an
        /// earlier call are not carried over.
        /// </summary>
        public void AddCommands(string arguments)
        {
            lock (_commands)
            {
                if (!string.IsNullOrWhiteSpace(arguments))
                {
                    string canisterArgument = SettingProvider.URL_PROTOCOL;

                    // Start tracking this command call for CallbackLog
                    CallbackLog.BeginRequest(arguments);
                    // Reset together with BeginRequest so the flag describes only this call.
                    _currentCallFailed = false;

                    // offline activation file
                    if (arguments.EndsWith(".canar", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Info($"Offline activation file detected: {arguments}");
                        CallbackLogger.Info($"Offline activation file detected: {arguments}");
                        _commands.Add(new ActivateOffline(arguments));
                    }
                    // canister:// argument
                    else if (arguments.StartsWith(canisterArgument, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Info($"Arguments passed: {arguments}");
                        CallbackLogger.Info($"Arguments passed: {arguments}");

                        // Strips the prefix. When there is no query, TrimEnd turns "<prefix>open/"
                        // into the command "open".
                        arguments = arguments.Substring(canisterArgument.Length);
                        string command = arguments.TrimEnd('/');
                        NameValueCollection queryString = null;

                        // Handle canister://<command>/?query format
                        if (arguments.IndexOf("/?") > 0)
                        {
                            // A "/?" or '?' at index 0 does not count as a separator because of
                            // the "> 0" test. The whole text is then looked up as a command name,
                            // and it falls to the unknown case. For "gettapes/?path=x", the
                            // command is "gettapes" and the query is "?path=x"; ParseQueryString
                            // drops the leading '?'.
                            command = arguments.Substring(0, arguments.IndexOf("/?"));
                            // Escaping runs before parsing so that '&' or '#' inside quoted values
                            // does not split or cut off a parameter.
                            queryString = HttpUtility.ParseQueryString(EscapeReservedInQuotes(arguments.Substring(arguments.IndexOf('?'))));
                        }
                        // Handle canister://<command>?query format (without forward slash)
                        else if (arguments.IndexOf('?') > 0)
                        {
                            command = arguments.Substring(0, arguments.IndexOf('?'));
                            queryString = HttpUtility.ParseQueryString(EscapeReservedInQuotes(arguments.Substring(arguments.IndexOf('?'))));
                        }

                        // The parameter collection stays null when there was no query, and it is
                        // passed on that way.
                        AddCommands(command, queryString);
                    }
                    // other arguments, should not reach here as only .canar files and canister:// are currently supported
                    else
                    {
                        Logger.Error($"Arguments '{arguments}' not supported.");
                        CallbackLogger.Error($"Arguments '{arguments}' not supported.");
                        // Nothing is queued for unsupported input; only the failure flag records
                        // it.
                        _currentCallFailed = true;
                    }

                    // Any ImmediateCommand in the queue triggers a run here, not only one added by
                    // this call. The returned task is not awaited.
                    if (_commands.Any(cmd => cmd is ImmediateCommand))
                    {
                        ProcessCommands();
                    }
                }
            }
        }

        /// <summary>
        /// Names are compared with the upper-cased command from the argument string or from the
        /// "command" field of ACTIONS JSON. ACTIONS and JSON are used only by the string parser:
        /// ACTIONS as a command name and JSON as its query key.
        /// </summary>
        private const string ACTIONS = "ACTIONS";
        private const string JSON = "JSON";
        private const string QUIT = "QUIT";
        private const string RESTART = "RESTART";
        private const string CRASH = "CRASH";
        private const string SENTRYEXCEPTION = "SENTRYEXCEPTION";
        private const string DEBUG = "DEBUG";
        private const string OPEN = "OPEN";
        private const string ACTIVATE = "ACTIVATE";
        private const string DEACTIVATE = "DEACTIVATE";
        private const string UPDATE = "UPDATE";
        private const string ADDARCHIVE = "ADDARCHIVE";
        private const string ADDRETRIEVE = "ADDRETRIEVE";
        private const string GETTAPES = "GETTAPES";

        /// <summary>
        /// Matching ignores case through ToUpperInvariant, so "Open" and "OPEN" both give
        /// ShowWindow. Unknown names add nothing and mark the call as failed.
        /// </summary>
        private void AddCommands(string command, NameValueCollection parameters)
        {
            switch (command.ToUpperInvariant())
            {
                case ACTIONS:
                    // The batch goes in at index 0, ahead of any deferred commands, and keeps its
                    // own JSON order. With no query, parameters is null; the exception this causes
                    // is caught in GetCommandsFromActionsJson, and the call is marked failed.
                    _commands.InsertRange(0, GetCommandsFromActionsJson(parameters));
                    break;
                case QUIT:
                    _commands.Add(new Quit());
                    break;
                case RESTART:
                    _commands.Add(new Restart());
                    break;
                case CRASH:
                    _commands.Add(new SentryCrash());
                    break;
                case SENTRYEXCEPTION:
                    _commands.Add(new SentryException());
                    break;
                case DEBUG:
                    _commands.Add(new EnableDebugLogging());
                    break;
                case OPEN:
                    _commands.Add(new ShowWindow());
                    break;
                case ACTIVATE:
                    _commands.Add(new ActivateLicense(parameters));
                    break;
                case DEACTIVATE:
                    _commands.Add(new DeactivateLicense());
                    break;
                case UPDATE:
                    _commands.Add(new Update());
                    break;
                case ADDARCHIVE:
                    _commands.Add(new AddArchive(parameters));
                    break;
                case ADDRETRIEVE:
                    _commands.Add(new AddRetrieve(parameters));
                    break;
                case GETTAPES:
                    _commands.Add(new GetTapes(parameters));
                    break;
                default:
                    Logger.Error($"Unable to process unknown command: '{command}'");
                    CallbackLogger.Error($"Unable to process unknown command: '{command}'");
                    _currentCallFailed = true;
                    break;
            }

        }

        /// <summary>
        /// Percent-encodes '#' and '&amp;' that sit between quote markers, where a marker is a
        /// literal '"' or the text "%22". Each marker flips the inside state, so markers pair up in
        /// order, and an unpaired one leaves the rest of the string inside. For example,
        /// ?sources="a&amp;b",c&amp;x=1 becomes ?sources="a%26b",c&amp;x=1. ParseQueryString then
        /// keeps a&amp;b in one value instead of starting a new parameter at the first '&amp;'.
        /// </summary>
        private static string EscapeReservedInQuotes(string query)
        {
            bool HasQuoteMarker(string value) => value.Contains('"') || value.Contains("%22", StringComparison.OrdinalIgnoreCase);

            if (string.IsNullOrEmpty(query))
            {
                return query;
            }

            // Without any marker the string is returned unchanged, so the loop below runs only for
            // quoted input.
            if (!HasQuoteMarker(query))
            {
                return query;
            }

            // The 16 extra characters leave room for a few escapes, since each one adds two
            // characters.
            var result = new System.Text.StringBuilder(query.Length + 16);
            bool insideQuotedContent = false;

            for (int i = 0; i < query.Length; i++)
            {
                char currentChar = query[i];

                // Handle %22 (quote marker) - toggle state
                if (currentChar == '%' && i + 2 < query.Length && query[i + 1] == '2' && query[i + 2] == '2')
                {
                    insideQuotedContent = !insideQuotedContent;
                    result.Append("%22");
                    // Skips the two digits, so the loop's i++ lands on the character after the
                    // marker.
                    i += 2; // Skip the '2' and '2'
                }
                // Handle " (actual quote) - toggle state  
                else if (currentChar == '"')
                {
                    insideQuotedContent = !insideQuotedContent;
                    result.Append(currentChar);
                }
                // Escape reserved characters only when inside quoted content
                else if (insideQuotedContent)
                {
                    // Only '#' and '&' are encoded; characters such as '=' and '+' inside quotes
                    // pass through. The markers stay in the output, so values parsed from it still
                    // contain the quote characters.
                    switch (currentChar)
                    {
                        case '#':
                            result.Append("%23");
                            break;

                        case '&':
                            result.Append("%26");
                            break;

                        default:
                            result.Append(currentChar);
                            break;
                    }
                }
                // Outside quoted content, append as-is
                else
                {
                    result.Append(currentChar);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Reads the JSON query value and parses it as an array of command objects. Any exception
        /// while reading or parsing is logged and marks the call as failed. An empty list is then
        /// returned, so ACTIONS adds nothing.
        /// </summary>
        private List<Command> GetCommandsFromActionsJson(NameValueCollection parameters)
        {
            string json = string.Empty;
            try
            {
                // Declared before the try so the error message can show what was received.
                json = parameters.Get(JSON);

                return GetCommandsFromJson(json);
            }
            catch (Exception e)
            {
                Logger.Error($"Error adding commands from actions json: '{json}'. Error: {e.Message}");
                CallbackLogger.Error($"Error adding commands from actions json: '{json}'. Error: {e.Message}");
                _currentCallFailed = true;
            }

            return new List<Command>();
        }

        /// <summary>
        /// Runs the unprocessed commands in queue order and returns whether the caller may go on
        /// loading the app. Quit, Restart, SentryCrash and SentryException set the result to false,
        /// while EnableDebugLogging, Update and DeactivateLicense set it back to true. The last of
        /// these in the run therefore decides, and other commands leave the result as it was. For
        /// example, [Quit, Debug] returns true, but [Debug, Quit] returns false.
        /// </summary>
        public async Task<bool> ProcessCommands()
        {
            // The matching Release comes only after pruning, so a second run never sees commands
            // this run has finished but not yet removed.
            await _processingCommands.WaitAsync();
            bool loadAppAllowed = true;
            List<Command> commands;

            lock (_commands)
            {
                Logger.Debug($"ProcessCommands called. Queue size: {_commands.Count}, Owner is null: {Owner == null}");
            }

            // The snapshot is taken under the lock and then walked without it. Commands added by
            // AddCommands while a step is awaited are not in this run; they stay unprocessed for
            // the next call.
            lock (_commands)
            {
                // Get all unprocessed commands. UICommands that can't process yet (Owner==null)
                // will be handled in the loop below by breaking when we hit them.
                commands = _commands.Where(c => !c.Processed).ToList();
            }

            // Counts both completed and failed commands, but not deferred ones. It decides whether
            // this run closes the CallbackLog request.
            int commandsRan = 0;
            foreach (Command command in commands)
            {
                try
                {
                    // These five are checked before the Owner test, so they run even while the UI
                    // is not loaded.
                    if (command is Quit)
                    {
                        QuitApplication();
                        loadAppAllowed = false;
                    }
                    else if (command is Restart)
                    {
                        RestartApplication();
                        loadAppAllowed = false;
                    }
                    else if (command is SentryCrash)
                    {
                        CrashApplication();
                        loadAppAllowed = false;
                    }
                    else if (command is SentryException)
                    {
                        ThrowSentryException();
                        loadAppAllowed = false;
                    }
                    else if (command is EnableDebugLogging)
                    {
                        SetDebugLoggingEnabled();
                        loadAppAllowed = true;
                    }
                    else
                    {
                        // UICommands require Owner (UI must be loaded)
                        // If Owner is null, UICommands are NOT processed - they remain in queue for later
                        // This is critical because UICommands will crash or behave incorrectly without Owner
                        if (Owner == null && command is UICommand)
                        {
                            // The break ends the whole run, so every command after the deferred
                            // one waits too, whether or not it needs the UI, and queue order is
                            // kept.
                            var commandType = command.GetType().Name;
                            Logger.Debug($"Deferring UICommand '{commandType}' - Owner not set (UI not loaded yet). Remaining commands in queue will be processed after UI loads.");
                            CallbackLogger.Debug($"Deferring UICommand '{commandType}' - waiting for UI to load");
                            // DO NOT skip/mark as processed - leave in queue so ProcessCommands will be called
                            // again when UI loads and Owner is set
                            break;  // Exit loop, defer UICommand
                        }
                        
                        // If we get here, either:
                        // 1. Owner is set (UI is available), and command IS a UICommand - process it
                        // 2. Command is NOT a UICommand (e.g., ImmediateCommand, no Owner needed) - process it
                        
                        if (command is ShowWindow)
                        {
                            // ShowWindow does not change the value that will be returned.
                            Logger.Debug($"Processing ShowWindow command (UICommand). Owner is null: {Owner == null}");
                            ShowMainWindow();
                        }
                        else if (command is Update)
                        {
                            Logger.Debug($"Processing Update command (UICommand). Owner is null: {Owner == null}");
                            UpdateApplication();
                            loadAppAllowed = true;
                        }
                        else if (command is ActivateLicense)
                        {
                            Logger.Debug($"Processing ActivateLicense command (UICommand). Owner is null: {Owner == null}");
                            // The awaited handlers keep the semaphore until their delegate's task
                            // finishes, so a long activation or archive delays every later run.
                            await ActivateLicense(command as ActivateLicense);
                        }
                        else if (command is ActivateOffline)
                        {
                            Logger.Debug($"Processing ActivateOffline command (UICommand). Owner is null: {Owner == null}");
                            await ActivateOffline(command as ActivateOffline);
                        }
                        else if (command is DeactivateLicense)
                        {
                            Logger.Debug($"Processing DeactivateLicense command (UICommand). Owner is null: {Owner == null}");
                            await DeactivateLicense();
                            loadAppAllowed = true;
                        }
                        else if (command is AddArchive)
                        {
                            Logger.Debug($"Processing AddArchive command (UICommand). Owner is null: {Owner == null}");
                            await AddArchiveCommand(command as AddArchive);
                        }
                        else if (command is AddRetrieve)
                        {
                            Logger.Debug($"Processing AddRetrieve command (UICommand). Owner is null: {Owner == null}");
                            await AddRetrieveCommand(command as AddRetrieve);
                        }
                        else if (command is GetTapes)
                        {
                            Logger.Debug($"Processing GetTapes command (UICommand). Owner is null: {Owner == null}");
                            await GetTapesCommand(command as GetTapes);
                        }
                    }

                    // Marked processed even when the handler only logged a failure. That outcome
                    // is carried by _currentCallFailed instead.
                    command.Processed = true;
                    commandsRan++;
                }
                catch (Exception e)
                {
                    Logger.Error($"Exception occurred while processing commands. Error: {e.Message}");
                    CallbackLogger.Error($"Exception occurred while processing commands. Error: {e.Message}");
                    _currentCallFailed = true;
                    SentrySdk.CaptureException(e);
                    // A thrown exception also marks the command processed and counts it, so one
                    // failing command does not stay in the queue, and the loop moves on to the
                    // next.
                    command.Processed = true;
                    commandsRan++;
                }
            }

            // Record the completed command call in CallbackLog
            if (commandsRan > 0)
            {
                // Closed only when something ran. A run that deferred its very first command
                // leaves the request open for the run that later handles it.
                CallbackLog.EndRequest(success: !_currentCallFailed);
            }

            lock (_commands)
            {
                int unprocessedCount = _commands.Count(c => !c.Processed);
                if (unprocessedCount > 0)
                {
                    Logger.Debug($"ProcessCommands finished. {unprocessedCount} command(s) remaining in queue (deferred UICommands).");
                }
                else
                {
                    Logger.Debug("ProcessCommands finished. All commands processed.");
                }
                
                // Pruning under the lock keeps deferred commands and any added during the run, and
                // it also drops null entries.
                _commands.RemoveAll(command => command == null || command.Processed);
            }

            _processingCommands.Release();
            return loadAppAllowed;
        }

        /// <summary>
        /// An async void event handler. It drops repeated text within DEBOUNCE_MS, queues the rest,
        /// then runs the queue. The comparison uses the normalised text, but AddCommands receives
        /// the original string.
        /// </summary>
        private async void ArgumentsPipe_OnRequest(string arguments)
        {
            Logger.Info($"Received '{arguments}' on ArgumentsPipe");

            // Normalize for debounce comparison (strip trailing /)
            string normalizedArgs = arguments?.TrimEnd('/') ?? string.Empty;
            // On the first message _lastArgumentsTime is DateTime.MinValue, so the difference is
            // huge and nothing is dropped.
            TimeSpan timeSinceLastCommand = DateTime.Now - _lastArgumentsTime;

            if (normalizedArgs == _lastArguments && timeSinceLastCommand.TotalMilliseconds < DEBOUNCE_MS)
            {
                Logger.Debug($"Debounced duplicate command '{arguments}' (received {timeSinceLastCommand.TotalMilliseconds:F0}ms after previous)");
                CallbackLogger.Debug($"Debounced duplicate command '{arguments}'");
                return;
            }

            _lastArguments = normalizedArgs;
            _lastArgumentsTime = DateTime.Now;

            // AddCommands may already have started a run for immediate commands. The awaited call
            // below then waits on the semaphore and handles whatever remains.
            AddCommands(arguments);

            await ProcessCommands();
        }

        /// <summary>
        /// Sends the arguments to the pipe name the running instance listens on. Any exception from
        /// the send is only logged, and nothing is returned to the caller.
        /// </summary>
        public static void SendArgumentsToRunningInstance(string arguments)
        {
            Logger.Info($"Passing '{arguments}' on ArgumentsPipe to running instance");

            try
            {
                NamedPipe<string>.Send("Canister", arguments);
            }
            catch (Exception e)
            {
                Logger.Error($"Exception occurred while sending arguments to running Canister instance. Error: {e.Message}");
            }
        }

        private void QuitApplication()
        {
            Logger.Info("Shutdown Canister");
            CallbackLogger.Info("Shutdown Canister");

            // false tells the delegate this is a quit rather than a restart.
            if (CloseApplicationDelegate != null)
            {
                CloseApplicationDelegate.Invoke(false);
            }
            else
            {
                // Dispatcher.Invoke waits until Shutdown has been called on the UI thread.
                Application.Current?.Dispatcher.Invoke(Application.Current.Shutdown);
            }
        }

        private void RestartApplication()
        {
            Logger.Info("Restart Canister");
            CallbackLogger.Info("Restart Canister");

            if (CloseApplicationDelegate != null)
            {
                CloseApplicationDelegate.Invoke(true);
            }
            else
            {
                Process process = new Process()
                {
                    StartInfo =
                        {
                            FileName = Environment.ProcessPath,
                            Arguments = "canister://open"
                        }
                };

                process.Start();

                Application.Current?.Dispatcher.Invoke(Application.Current.Shutdown);
            }
        }

        /// <summary>
        /// Hands the check to the UI thread without waiting for it. With no delegate nothing
        /// happens, and unlike most handlers the call is not marked as failed.
        /// </summary>
        private void UpdateApplication()
        {
            Logger.Info("Check for updates");
            CallbackLogger.Info("Check for updates");

            if (CheckForUpdatesDelegate != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CheckForUpdatesDelegate.Invoke();
                }));
            }
        }

        /// <summary>
        /// With a delegate, the crash is posted to the UI thread. Otherwise the one-second timer
        /// crashes from its own thread, after this run has already marked the command processed.
        /// </summary>
        private void CrashApplication()
        {
            Logger.Info("Trigger test crash");
            CallbackLogger.Info("Trigger test crash");

            if (CrashApplicationDelegate != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CrashApplicationDelegate.Invoke();
                }));
            }
            else
            {
                _crashTimer.Start();
            }
        }

        /// <summary>
        /// BeginInvoke does not wait, so an exception thrown by the delegate is not caught by
        /// ProcessCommands. A missing delegate marks the call as failed.
        /// </summary>
        private void ThrowSentryException()
        {
            Logger.Info("Trigger Sentry exception test");
            CallbackLogger.Info("Trigger Sentry exception test");

            if (ThrowSentryExceptionDelegate != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ThrowSentryExceptionDelegate.Invoke();
                }));
            }
            else
            {
                Logger.Error("ThrowSentryExceptionDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("ThrowSentryExceptionDelegate is null - cannot throw Sentry exception");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// Sets the threshold of every root appender derived from AppenderSkeleton to Level.All, so
        /// messages of every level get past those appenders. Other appender types and logger levels
        /// are left alone. If the repository is not a Hierarchy, the cast throws, and
        /// ProcessCommands' catch marks the call as failed.
        /// </summary>
        private void SetDebugLoggingEnabled()
        {
            Logger.Info("Enable debug logging");
            CallbackLogger.Info("Enable debug logging");

            foreach (log4net.Appender.IAppender appender in ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Appenders)
            {
                if (appender is log4net.Appender.AppenderSkeleton appenderSkeleton)
                {
                    appenderSkeleton.Threshold = log4net.Core.Level.All;
                }
            }
        }

        /// <summary>
        /// Posts the activation to the UI thread without waiting. A missing delegate marks the call
        /// as failed, whereas DeactivateLicense only warns in that case.
        /// </summary>
        private void ShowMainWindow()
        {
            Logger.Info("Show main window");
            CallbackLogger.Info("Show main window");

            // This UI method is only being called by the async command processing
            // so there is no need for an await here
            if (ActivateWindowDelegate != null)
            {
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ActivateWindowDelegate.Invoke();
                }));
            }
            else
            {
                Logger.Warn("ActivateWindowDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Warn("ActivateWindowDelegate is null - cannot show window");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// Keeps only the last four characters: "ABCD-1234" gives "****1234". Null, empty or keys
        /// of four characters or fewer give "****", so a short key is never logged whole.
        /// </summary>
        private static string MaskLicenseKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length <= 4)
            {
                return "****";
            }

            return "****" + key.Substring(key.Length - 4);
        }

        /// <summary>
        /// InvokeAsync on a delegate returning Task&lt;bool&gt; yields a
        /// Task&lt;Task&lt;bool&gt;&gt;, and Unwrap gives the inner task, so the await covers the
        /// whole activation and not just its start. A false result, an exception, including a null
        /// Application.Current, or a missing delegate each mark the call as failed.
        /// </summary>
        private async Task ActivateLicense(ActivateLicense command)
        {
            Logger.Info($"Activate license with key: {MaskLicenseKey(command.key)}");
            CallbackLogger.Info($"Activate license with key: {MaskLicenseKey(command.key)}");

            if (ActivateLicenseDelegate != null)
            {
                try
                {
                    Logger.Debug($"ActivateLicenseDelegate is set. About to invoke on dispatcher.");
                    // This must be awaited, because it checks In Queue Item.
                    // Await the async delegate - InvokeAsync(...).Task.Unwrap() waits for the full async operation
                    bool result = await Application.Current.Dispatcher.InvokeAsync(() => ActivateLicenseDelegate(command.key)).Task.Unwrap();
                    Logger.Info($"ActivateLicenseDelegate completed. Result: {result}");
                    CallbackLogger.Info($"License activation completed. Result: {result}");
                    if (!result)
                    {
                        _currentCallFailed = true;
                    }

                    Logger.Debug($"ActivateLicense command fully completed.");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception in ActivateLicense: {ex.Message}");
                    Logger.Error($"Stack trace: {ex.StackTrace}");
                    CallbackLogger.Error($"Exception in ActivateLicense: {ex.Message}");
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Error("ActivateLicenseDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("ActivateLicenseDelegate is null - cannot activate license");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// Same flow as ActivateLicense, passing the .canar file path given to AddCommands instead
        /// of a key.
        /// </summary>
        private async Task ActivateOffline(ActivateOffline command)
        {
            Logger.Info($"Activate license offline with file: {command.filePath}");
            CallbackLogger.Info($"Activate license offline with file: {command.filePath}");

            if (ActivateOfflineDelegate != null)
            {
                try
                {
                    Logger.Debug($"ActivateOfflineDelegate is set. About to invoke on dispatcher.");
                    
                    // Await the async delegate - InvokeAsync(...).Task.Unwrap() waits for the full async operation
                    bool result = await Application.Current.Dispatcher.InvokeAsync(() => ActivateOfflineDelegate(command.filePath)).Task.Unwrap();
                    Logger.Info($"ActivateOfflineDelegate completed. Result: {result}");
                    CallbackLogger.Info($"Offline license activation completed. Result: {result}");
                    if (!result)
                    {
                        _currentCallFailed = true;
                    }

                    Logger.Debug($"ActivateOffline command fully completed.");
                }
                catch (Exception ex)
                {
                    Logger.Error($"Exception in ActivateOffline: {ex.Message}");
                    Logger.Error($"Stack trace: {ex.StackTrace}");
                    CallbackLogger.Error($"Exception in ActivateOffline: {ex.Message}");
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Error("ActivateOfflineDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("ActivateOfflineDelegate is null - cannot activate license offline");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// Has no try of its own, so an exception reaches ProcessCommands' catch, which also marks
        /// the call as failed. A missing delegate only logs a warning and leaves the flag
        /// unchanged.
        /// </summary>
        private async Task DeactivateLicense()
        {
            Logger.Info("Deactivate license");
            CallbackLogger.Info("Deactivate license");

            if (DeactivateLicenseDelegate != null)
            {
                //This must be awaited, because it checks In Queue Item
                bool result = await Application.Current.Dispatcher.InvokeAsync(DeactivateLicenseDelegate).Task.Unwrap();
                Logger.Info($"DeactivateLicense command completed. Result: {result}");
                if (!result)
                {
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Warn("DeactivateLicenseDelegate is null - delegates not wired up yet or MainWindow not loaded");
            }
        }

        /// <summary>
        /// Checks each source on disk as a file or a folder. Missing sources are dropped with a
        /// warning, and the rest go on. For example, sources [a (exists), b (missing)] log one skip
        /// and call the delegate with [a]. A null or empty list, or no valid source, aborts and
        /// marks the call as failed. Null destinations are passed through as null.
        /// </summary>
        private async Task AddArchiveCommand(AddArchive command)
        {
            string sourcesDisplay = command.sources != null ? string.Join(", ", command.sources) : "none";
            Logger.Info($"Add archive with sources: [{sourcesDisplay}], destinationtape: {command.destinationtape ?? "none"}, destinationfolder: {command.destinationfolder ?? "none"}");
            CallbackLogger.Info($"Add archive with sources: [{sourcesDisplay}]");

            if (AddArchiveDelegate != null)
            {
                if (command.sources != null && command.sources.Length > 0)
                {
                    // Validate that sources exist before executing
                    var validSources = new List<string>();
                    var missingSources = new List<string>();
                    
                    foreach (var source in command.sources)
                    {
                        if (File.Exists(source) || Directory.Exists(source))
                        {
                            validSources.Add(source);
                        }
                        else
                        {
                            missingSources.Add(source);
                            Logger.Warn($"Source path does not exist and will be skipped: '{source}'");
                            CallbackLogger.Warn($"Source path does not exist: '{source}'");
                        }
                    }
                    
                    if (missingSources.Count > 0)
                    {
                        Logger.Info($"Skipped {missingSources.Count} non-existent source(s). Continuing with {validSources.Count} valid source(s).");
                        CallbackLogger.Info($"Skipped {missingSources.Count} non-existent source(s).");
                    }
                    
                    if (validSources.Count > 0)
                    {
                        // Pass cancellation token so the delegate can be cancelled on app shutdown
                        bool result = await Application.Current.Dispatcher.InvokeAsync(() => AddArchiveDelegate(validSources.ToArray(), command.destinationtape, command.destinationfolder, AppShutdownToken)).Task.Unwrap();
                        Logger.Info($"AddArchive completed. Result: {result}");
                        CallbackLogger.Info($"AddArchive completed. Result: {result}");
                        if (!result)
                        {
                            _currentCallFailed = true;
                        }
                    }
                    else
                    {
                        Logger.Error("No valid source paths found. Archive command aborted.");
                        CallbackLogger.Error("No valid source paths found.");
                        _currentCallFailed = true;
                    }
                }
                else
                {
                    Logger.Error("No source paths provided. Archive command aborted.");
                    CallbackLogger.Error("No source paths provided.");
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Error("AddArchiveDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("AddArchiveDelegate is null - cannot add archive");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// Sources are not checked on disk here; only null, empty or whitespace entries are
        /// removed. For example, ["x", "", " "] leaves ["x"] and logs that two were filtered. A
        /// null or empty list, or one with nothing left after filtering, marks the call as failed.
        /// </summary>
        private async Task AddRetrieveCommand(AddRetrieve command)
        {
            string sourcesDisplay = command.sources != null ? string.Join(", ", command.sources) : "none";
            Logger.Info($"Add retrieve with sources: [{sourcesDisplay}], sourcetape: {command.sourcetape ?? "none"}, destinationpath: {command.destinationpath ?? "none"}");
            CallbackLogger.Info($"Add retrieve with sources: [{sourcesDisplay}]");

            if (AddRetrieveDelegate != null)
            {
                if (command.sources != null && command.sources.Length > 0)
                {
                    // Validate that sources are not empty
                    var validSources = command.sources.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                    
                    if (validSources.Length > 0)
                    {
                        if (validSources.Length < command.sources.Length)
                        {
                            Logger.Warn($"Filtered out {command.sources.Length - validSources.Length} empty/null source path(s).");
                        }
                        
                        // Pass cancellation token so the delegate can be cancelled on app shutdown
                        bool result = await Application.Current.Dispatcher.InvokeAsync(() => AddRetrieveDelegate(validSources, command.sourcetape, command.destinationpath, AppShutdownToken)).Task.Unwrap();
                        Logger.Info($"AddRetrieve completed. Result: {result}");
                        CallbackLogger.Info($"AddRetrieve completed. Result: {result}");
                        if (!result)
                        {
                            _currentCallFailed = true;
                        }
                    }
                    else
                    {
                        Logger.Error("No valid source paths found (all were empty/null). Retrieve command aborted.");
                        CallbackLogger.Error("No valid source paths found.");
                        _currentCallFailed = true;
                    }
                }
                else
                {
                    Logger.Error("No source paths provided. Retrieve command aborted.");
                    CallbackLogger.Error("No source paths provided.");
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Error("AddRetrieveDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("AddRetrieveDelegate is null - cannot add retrieve");
                _currentCallFailed = true;
            }
        }

        /// <summary>
        /// A null path is passed to the delegate unchanged. Any handling of a default location is
        /// left to the delegate.
        /// </summary>
        private async Task GetTapesCommand(GetTapes command)
        {
            Logger.Info($"Get tapes with output path: {command.path ?? "default (AppData)"}");
            CallbackLogger.Info($"Get tapes - output path: {command.path ?? "default"}");

            if (GetTapesDelegate != null)
            {
                // Pass cancellation token so the delegate can be cancelled on app shutdown
                bool result = await Application.Current.Dispatcher.InvokeAsync(() => GetTapesDelegate(command.path, AppShutdownToken)).Task.Unwrap();
                Logger.Info($"GetTapes completed. Result: {result}");
                CallbackLogger.Info($"GetTapes completed. Result: {result}");
                if (!result)
                {
                    _currentCallFailed = true;
                }
            }
            else
            {
                Logger.Error("GetTapesDelegate is null - delegates not wired up yet or MainWindow not loaded");
                CallbackLogger.Error("GetTapesDelegate is null - cannot get tapes");
                _currentCallFailed = true;
            }
        }

        #endregion

        /// <summary>
        /// Parses a JSON array and keeps only its object elements, skipping non-object entries and
        /// any object that ConvertToCommand rejects. For example,
        /// [{"command":"open"},5,{"command":"quit"}] gives ShowWindow then Quit. A top-level value
        /// that is not an array makes JArray.Parse throw, and the caller must handle that.
        /// </summary>
        public static List<Command> GetCommandsFromJson(string json)
        {
            List<Command> commands = new List<Command>();

            JArray jsonArray = JArray.Parse(json);

            foreach (JObject job in jsonArray.Children<JObject>())
            {
                Command parsedCommand = ConvertToCommand(job);
                if (parsedCommand != null)
                {
                    commands.Add(parsedCommand);
                }
            }

            return commands;
        }

        /// <summary>
        /// Reads "command" without regard to case. A missing or blank name returns null without
        /// logging, while an unknown one is logged and returns null. There is no ACTIONS case, so a
        /// batch cannot contain another batch. Fields are filled from JSON properties of the same
        /// name, and absent ones stay null.
        /// </summary>
        private static Command ConvertToCommand(JObject job)
        {
            string commandType = job["command"]?.ToString()?.ToUpperInvariant();

            if (string.IsNullOrWhiteSpace(commandType))
            {
                return null;
            }

            switch (commandType)
            {
                case QUIT:
                    return new Quit();

                case RESTART:
                    return new Restart();

                case UPDATE:
                    return new Update();

                case CRASH:
                    return new SentryCrash();

                case SENTRYEXCEPTION:
                    return new SentryException();

                case DEBUG:
                    return new EnableDebugLogging();

                case OPEN:
                    return new ShowWindow();

                case ACTIVATE:
                    return new ActivateLicense
                    {
                        key = job["key"]?.ToString()
                    };

                case DEACTIVATE:
                    return new DeactivateLicense();

                case ADDARCHIVE:
                    // A missing "sources" leaves the array null, which AddArchiveCommand reports
                    // as no source paths provided.
                    string[] archiveSources = job["sources"]?.ToObject<string[]>();
                    return new AddArchive
                    {
                        sources = archiveSources,
                        destinationtape = job["destinationtape"]?.ToString(),
                        destinationfolder = job["destinationfolder"]?.ToString()
                    };

                case ADDRETRIEVE:
                    // A missing "sources" leaves the array null, which AddRetrieveCommand reports
                    // as no source paths provided.
                    string[] retrieveSources = job["sources"]?.ToObject<string[]>();
                    return new AddRetrieve
                    {
                        sources = retrieveSources,
                        sourcetape = job["sourcetape"]?.ToString(),
                        destinationpath = job["destinationpath"]?.ToString()
                    };

                case GETTAPES:
                    return new GetTapes
                    {
                        path = job["path"]?.ToString()
                    };

                default:
                    Logger.Error($"Unknown command type in JSON: '{commandType}'");
                    return null;
            }
        }
    }
}
