/*
 * Entry point that turns a custom-scheme URL into a running client. It reads an optional log file
 * option, then splits the URL query into known launch arguments and pass-through custom arguments
 * and checks the required keys. It then trades the app token for access and refresh tokens through
 * a loginAsApp mutation sent over http to the URL's host and port. If no EvvavoClient process is
 * running, it starts one with the pipe name on its command line, sends a launch command over the
 * pipe, and relays the client's output until it exits. Static fields carry state, so the log
 * option, arguments and pipe handler must be set in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using GraphQL;
using Newtonsoft.Json;
using Evvavo;
using Evvavo.Data.ServerData;

namespace UrlSchemaLauncher
{
    public static class Program
    {
        /// <summary>
        /// Part of argument that indicates log file path.
        /// </summary>
        private const string LogFileParam = "logFile";

        public const string DefaultScheme = "http";

        /// <summary>
        /// Set by CheckLogToFile only after a test write succeeds; LogToFile writes here whenever
        /// _isLoggingToFile is true.
        /// </summary>
        private static string _logFile;

        private static bool _isLoggingToFile;

        /// <summary>
        /// Created in Main after login; BuildExecutableArgs reads its pipe name, so it must exist
        /// before that call.
        /// </summary>
        private static PipeHandler _pipeHandler;

        /// <summary>
        /// Query keys the launcher consumes itself; any other key goes to the client's command line
        /// as a custom argument.
        /// </summary>
        private static readonly HashSet<string> ClientArgs = new HashSet<string>
        {
            "workspaceId",
            "projectId",
            "sceneId",
            "clientMode",
            "platformMode",
            "configurationId",
            "lang",
            "appToken"
        };

        /// <summary>
        /// Checked after defaults are added, so only these keys can still be missing.
        /// </summary>
        private static readonly HashSet<string> RequiredArgs = new HashSet<string>
        {
            "workspaceId",
            "projectId",
            "appToken"
        };

        /// <summary>
        /// Values are query strings or defaults; sceneId and configurationId default to int 0,
        /// which is why readers call ToString before parsing.
        /// </summary>
        private static readonly Dictionary<string, object> _launchArgsDictionary = new Dictionary<string, object>();
        /// <summary>
        /// Passed to the client as -key value pairs; BuildExecutableArgs also adds pipeName and
        /// logFile here.
        /// </summary>
        private static readonly Dictionary<string, object> _customArgsDictionary = new Dictionary<string, object>();

        /// <summary>
        /// Lookup is case-sensitive and limited to these two names, so "VR" or "ar" becomes
        /// PlatformMode.Undefined in BuildLaunchCommand.
        /// </summary>
        private static readonly Dictionary<string, PlatformMode> PlatformModeNames =
            new Dictionary<string, PlatformMode>
            {
                {"vr", PlatformMode.Vr},
                {"desktop", PlatformMode.Desktop}
            };

        /// <summary>
        /// Case-sensitive as well; any other clientMode value becomes GameMode.Undefined.
        /// </summary>
        private static readonly Dictionary<string, GameMode> ClientModes =
            new Dictionary<string, GameMode>
            {
                {"view", GameMode.View},
                {"preview", GameMode.Preview},
                {"edit", GameMode.Edit}
            };

        /// <summary>
        /// Sent as the clientInfo field of the loginAsApp mutation.
        /// </summary>
        private const string ClientInfo = "Evvavo Client URLSchemeLauncher";

        private const string ErrorHeader = "Error(s): ";
        private const string ApiErrorHeader = "API Error(s): ";

        /// <summary>
        /// The client binary sits one level above the launcher's base directory, with the .exe
        /// suffix only on Windows.
        /// </summary>
        private static string EvvavoClientPath
        {
            get
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return $@"{AppDomain.CurrentDomain.BaseDirectory}../EvvavoClient";
                }

                return $@"{AppDomain.CurrentDomain.BaseDirectory}../EvvavoClient.exe";
            }
        }

        private static void Main(string[] args)
        {
            // No lang argument exists yet, so this message's language follows the current culture.
            if (args.Length == 0)
            {
                ShowErrorMessage("There are no arguments. This is not for launch from explorer.",
                    "Нет аргументов. Запуск возможен только через URL-схему.");
                return;
            }

            // Runs before argument parsing so InitializeArguments can already log.
            CheckLogToFile(args);

            // args[0] is taken as the whole launch URL; only its query, host and port are used.
            var uriBuilder = new UriBuilder(args[0]);
            // UriBuilder.Query keeps the leading '?', which ParseQueryString skips.
            InitializeArguments(uriBuilder.Query);

            if (!CheckRequiredArguments())
            {
                return;
            }

            // Both URIs reuse the launch URL's host and port: the first becomes the client's API
            // base, the second the GraphQL endpoint.
            var hostUriBuilder = new UriBuilder(DefaultScheme, uriBuilder.Host, uriBuilder.Port);
            var graphQLUriBuilder = new UriBuilder(DefaultScheme, uriBuilder.Host, uriBuilder.Port, "query");
            var graphQlWrapper = new GraphQLWrapper(graphQLUriBuilder.Uri);

            GraphQLResponse<DataTypes.LoginAsAppData> loginResponse = null;

            try
            {
                // appToken is present because CheckRequiredArguments passed, but it may be empty.
                loginResponse = graphQlWrapper.SendMutation<DataTypes.LoginAsAppData>(Mutations.LoginAsAppRaw,
                    new List<string>
                    {
                        _launchArgsDictionary["appToken"].ToString(),
                        ClientInfo
                    });
            }
            catch (Exception exception)
            {
                // The exception's full ToString text, stack trace included, is both shown and
                // logged.
                ShowErrorMessage($"{ErrorHeader}{exception}", $"{ErrorHeader}{exception}");
                return;
            }

            // GraphQL errors arrive inside the response, not as exceptions. Their messages are
            // joined with no separator, so "A" and "B" give "AB", and all-empty messages show
            // "unknown".
            if (loginResponse.Errors?.Length > 0)
            {
                string message = loginResponse.Errors.Aggregate(string.Empty,
                    (current, errorResponse) => current + errorResponse.Message);
                message = string.IsNullOrEmpty(message) ? "unknown" : message;
                ShowErrorMessage($"{ApiErrorHeader}{message}", $"{ApiErrorHeader}{message}");
                return;
            }

            // A null Data or loginAsApp here throws NullReferenceException, which nothing in Main
            // catches.
            var accessToken = loginResponse.Data.loginAsApp.accessToken;
            var refreshToken = loginResponse.Data.loginAsApp.refreshToken;
            // Must exist before BuildExecutableArgs, which puts its pipe name on the client's
            // command line.
            _pipeHandler = new PipeHandler();

            // Matches by process name alone; if any EvvavoClient is running, no client starts, and
            // Main returns at the null check below without sending a launch command.
            var evvavoClientInstances = Process.GetProcessesByName("EvvavoClient");
            Process currentClientInstance = null;

            if (evvavoClientInstances.Length == 0)
            {
                // The app token never appears here, since it is a launch argument and not a custom
                // one.
                string executableArgs = BuildExecutableArgs();
                if (_isLoggingToFile)
                {
                    LogToFile($"Executables args: {executableArgs}");
                }

                // RedirectStandardOutput requires UseShellExecute to be false; the loops at the
                // end read that output.
                currentClientInstance = new Process
                {
                    StartInfo =
                    {
                        FileName = EvvavoClientPath,
                        Arguments = executableArgs,
                        WindowStyle = ProcessWindowStyle.Normal,
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                    }
                };

                if (_isLoggingToFile)
                {
                    LogToFile($"Starting the process {EvvavoClientPath}");
                }

                try
                {
                    // Any failure to start is reported as the file not being found.
                    currentClientInstance.Start();
                }
                catch
                {
                    ShowErrorMessage($"{EvvavoClientPath} not found.", $"{EvvavoClientPath} не найден.");
                    return;
                }
            }

            if (currentClientInstance == null)
            {
                return;
            }

            var launchCommand = BuildLaunchCommand(hostUriBuilder.Uri.ToString().TrimEnd('/'),
                accessToken, refreshToken);

            try
            {
                // Blocks until the new client connects to the pipe named on its command line; a
                // failure is shown, and output relaying still follows.
                _pipeHandler.SendMessage(launchCommand);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message, ex.Message);
            }

            var standardOutput = currentClientInstance.StandardOutput;

            if (_isLoggingToFile)
            {
                // The logged copy is rebuilt from the same arguments with both tokens set to
                // "***".
                var maskedCommand = JsonConvert.SerializeObject(
                    BuildLaunchCommand(launchCommand.LaunchParams.ApiBaseUrl, "***", "***"));
                LogToFile(maskedCommand);

                while (!currentClientInstance.HasExited)
                {
                    Thread.Yield();
                    // ReadLine returns null at end of stream, which is skipped; the loop ends once
                    // HasExited is true.
                    var outputString = standardOutput.ReadLine();

                    if (!string.IsNullOrEmpty(outputString))
                    {
                        LogToFile(outputString);
                    }
                }

                // Returning keeps the file branch from also running the console loop below.
                return;
            }

            try
            {
                while (!currentClientInstance.HasExited)
                {
                    Thread.Yield();
                    var outputString = standardOutput.ReadLine();

                    if (!string.IsNullOrEmpty(outputString))
                    {
                        Console.WriteLine(outputString);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // Rethrows after printing, so the launcher ends with the client-output error.
                throw;
            }
        }

        /// <summary>
        /// Try to write to log file if `-logFile` argument exists.
        /// </summary>
        /// <param name="args">Console arguments</param>
        private static void CheckLogToFile(IEnumerable<string> args)
        {
            foreach (var argument in args)
            {
                // Substring match, so "-logFile", "--logFile=x" and "-logFileX" all qualify; every
                // match is processed, and the last one decides.
                if (!argument.Contains("-" + LogFileParam)) continue;

                // The path is the text after the first '=' ("-logFile=a.txt" gives "a.txt"), else
                // after the first space, else the next argument. With no next argument it is null,
                // and CanWriteToFile then fails, leaving logging off.
                var logFilePath = argument.Contains('=')
                    ? argument.Split(new[] {'='}, 2)[1]
                    : argument.Contains(' ')
                        ? argument.Split(new[] {' '}, 2)[1]
                        : args.SkipWhile(arg => arg != argument).ElementAtOrDefault(1);

                // Empty or null for a bare file name, in which case no directory is created.
                var targetDirectory = Path.GetDirectoryName(logFilePath);

                try
                {
                    if (!string.IsNullOrEmpty(targetDirectory) && !Directory.Exists(targetDirectory))
                        Directory.CreateDirectory(targetDirectory);

                    // A test write proves the file works before logging is switched on.
                    if (CanWriteToFile(logFilePath))
                    {
                        _logFile = logFilePath;
                        _isLoggingToFile = true;
                    }
                    else
                    {
                        _isLoggingToFile = false;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Can't use {logFilePath} directory. {ex}.");
                    _isLoggingToFile = false;
                }
            }
        }

        private static void InitializeArguments(string query)
        {
            // Keys and values come back URL-decoded, and a repeated key yields one entry whose
            // values are joined by commas, so Add never sees a duplicate. A query part without '='
            // has a null key, and key.ToString() then throws.
            var nameValueCollection = HttpUtility.ParseQueryString(query);
            var count = 0;

            foreach (var key in nameValueCollection)
            {
                var argKey = key.ToString();
                if (ClientArgs.Contains(argKey))
                {
                    // count is the key's position in the collection, so the value is read by index
                    // alongside the key.
                    _launchArgsDictionary.Add(argKey, nameValueCollection[count]);
                }
                else
                {
                    _customArgsDictionary.Add(argKey, nameValueCollection[count]);
                }

                count += 1;
            }

            // Defaults fill keys the URL left out: clientMode "view", platformMode "desktop",
            // sceneId and configurationId 0.
            if (!_launchArgsDictionary.ContainsKey("clientMode"))
            {
                _launchArgsDictionary.Add("clientMode", "view");
            }

            if (!_launchArgsDictionary.ContainsKey("platformMode"))
            {
                _launchArgsDictionary.Add("platformMode", "desktop");
            }

            if (!_launchArgsDictionary.ContainsKey("sceneId"))
            {
                _launchArgsDictionary.Add("sceneId", 0);
            }

            if (!_launchArgsDictionary.ContainsKey("configurationId"))
            {
                _launchArgsDictionary.Add("configurationId", 0);
            }

            if (!_launchArgsDictionary.ContainsKey("lang"))
            {
                // lang is still absent here, so IsRussianLanguage decides by the current culture.
                _launchArgsDictionary.Add("lang", IsRussianLanguage() ? "ru" : "en");
            }
            
            if (_isLoggingToFile)
            {
                // appToken is left out of the log, while custom arguments are logged in full.
                LogToFile($"[INFO] Arguments: {string.Join(",", _launchArgsDictionary.Where(pair => pair.Key != "appToken").Concat(_customArgsDictionary))}");
            }
        }

        private static string BuildExecutableArgs()
        {
            // The indexer overwrites any pipeName that came from the URL.
            _customArgsDictionary["pipeName"] = _pipeHandler.GetPipeName();
            // Without a logFile key from the URL, "-" is passed as its value.
            if (!_customArgsDictionary.ContainsKey(LogFileParam)) _customArgsDictionary.Add(LogFileParam, "-");

            // E.g. pipeName vw-1 and logFile - give "-pipeName" "vw-1" "-logFile" "-" with a
            // trailing space, in the dictionary's enumeration order.
            return _customArgsDictionary.Aggregate(string.Empty,
                (current, customArgument) => current + $"{QuoteArgument("-" + customArgument.Key)} {QuoteArgument(customArgument.Value)} ");
        }

        private static string QuoteArgument(object value)
        {
            // Embedded quotes are removed and null becomes empty. Trailing backslashes are doubled
            // so the closing quote stays unescaped: C:\logs\ becomes "C:\logs\\".
            var text = (value?.ToString() ?? string.Empty).Replace("\"", string.Empty);
            var trailingBackslashes = text.Length - text.TrimEnd('\\').Length;
            return $"\"{text}{new string('\\', trailingBackslashes)}\"";
        }

        private static bool CheckRequiredArguments()
        {
            // Only key presence is checked, so "appToken=" with an empty value passes.
            var missedArguments = RequiredArgs.Where(key => !_launchArgsDictionary.ContainsKey(key)).ToList();

            if (missedArguments.Count == 0)
            {
                return true;
            }

            // Unseeded Aggregate runs only on a non-empty list here and gives e.g. "workspaceId,
            // appToken".
            var missedArgumentsConcatenated = missedArguments.Aggregate((current, next) => current + ", " + next);
            ShowErrorMessage($"Some of required keys are not specified: {missedArgumentsConcatenated}.",
                $"Не указаны некоторые требуемые аргументы: {missedArgumentsConcatenated}");
            return false;
        }

        private static PipeCommand BuildLaunchCommand(string host, string accessToken, string refreshToken)
        {
            // Depends on InitializeArguments having run. Int32.Parse throws FormatException on ids
            // such as projectId=abc, and Main does not catch it. Main calls this twice, and the
            // calls differ only in the tokens.
            return new PipeCommand
            {
                Command = PipeCommandType.Launch,
                LaunchParams = new PipeCommand.PipeLaunchCommandData
                {
                    ApiBaseUrl = host,
                    Lang = (string) _launchArgsDictionary["lang"],
                    WorkspaceId = Int32.Parse(_launchArgsDictionary["workspaceId"].ToString()),
                    ProjectId = Int32.Parse(_launchArgsDictionary["projectId"].ToString()),
                    SceneId = Int32.Parse(_launchArgsDictionary["sceneId"].ToString()),
                    LaunchMode = ClientModes.ContainsKey(_launchArgsDictionary["clientMode"].ToString())
                        ? ClientModes[_launchArgsDictionary["clientMode"].ToString()]
                        : GameMode.Undefined,
                    PlatformMode = PlatformModeNames.ContainsKey(_launchArgsDictionary["platformMode"].ToString())
                        ? PlatformModeNames[_launchArgsDictionary["platformMode"].ToString()]
                        : PlatformMode.Undefined,
                    ProjectConfigurationId = Int32.Parse(_launchArgsDictionary["configurationId"].ToString()),
                    AccessToken = accessToken,
                    RefreshToken = refreshToken
                }
            };
        }

        private static void ShowErrorMessage(string en, string ru)
        {
            string title = "Error";
            var message = en;

            // The Russian title and text replace the English ones, while the log below always
            // receives the English text.
            if (IsRussianLanguage())
            {
                title = "Ошибка";
                message = ru;
            }

            if (_isLoggingToFile)
            {
                LogToFile(en);
            }

            // The dialog blocks until dismissed; only then is the text written to the console.
            MessageBox.ShowError(title, message);
            Console.WriteLine(message);
        }

        private static void LogToFile(string message)
        {
            try
            {
                // Each message opens, appends to and closes the file, wrapped in newlines; errors
                // go to the console and are otherwise ignored.
                var streamFile = new FileStream(_logFile, FileMode.Append,
                    FileAccess.Write);

                var bytes = Encoding.UTF8.GetBytes($"\n{message}\n");
                streamFile.Write(bytes, 0, bytes.Length);
                streamFile.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        public static bool IsRussianLanguage()
        {
            // A non-empty lang decides alone: "ru" gives true, anything else, "RU" included,
            // false. Only without lang does the culture's two-letter code decide.
            bool hasLanguageArgument = _launchArgsDictionary.ContainsKey("lang") &&
                                       !string.IsNullOrEmpty((string) _launchArgsDictionary["lang"]);

            bool isRussianLanguageArgument = hasLanguageArgument &&
                                             (string) _launchArgsDictionary["lang"] == "ru";

            bool isCurrentLanguageRussian = !hasLanguageArgument &&
                                            CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ru";

            return isRussianLanguageArgument || isCurrentLanguageRussian;
        }

        private static bool CanWriteToFile(string path)
        {
            try
            {
                // Proves write access by appending one space byte, creating the file if absent, so
                // each check leaves a space in the log.
                using var streamFile = new FileStream(path, FileMode.Append, FileAccess.Write);
                streamFile.Write(Encoding.UTF8.GetBytes(" "), 0, 1);
                streamFile.Close();
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
    }
}
