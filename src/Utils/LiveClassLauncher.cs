/*
 * Starts the live-class executable from the LiveClasses folder under the application base
 * directory and passes it its launch data over a named pipe. LaunchLiveClass first picks a device
 * id, kills every process whose name contains LIVE_CLASS_NAME and stops the previous pipe server.
 * It then starts a new NamedPipeServer on a background task, starts the process and waits for
 * ProgramVisibilityDetector before timing the launch. _pipeServer survives between launches and is
 * stopped by the next launch or by the finalizer.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using LantaVia.Constants;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.Utils
{
    public class LiveClassLauncher
    {
        private readonly ServerLogger _errorLogReporter;
        private readonly ILogger _logger;
        private readonly ISmallDataStorage _storage;
        private readonly UniqueIdHelper _uniqueIdHelper;
        private ProcessLauncher? _launcher;
        private NamedPipeServer? _pipeServer;
        private Task? _launcherTask;

        public LiveClassLauncher(ServerLogger errorLogReporter, ILogger logger, ISmallDataStorage storage, UniqueIdHelper uniqueIdHelper)
        {
            _errorLogReporter = errorLogReporter;
            _logger = logger;
            _storage = storage;
            _uniqueIdHelper = uniqueIdHelper;
            _launcher = null;
            _pipeServer = null;
            _launcherTask = null;
        }

        /// <summary>
        /// This matches the exact process name, unlike the Contains match used when killing.
        /// </summary>
        public static Task<bool> IsLiveClassRunning()
        {
            var allProcesses = Process.GetProcessesByName(AppConstants.LIVE_CLASS_NAME);
            return Task.FromResult(allProcesses.Length > 0);
        }

        /// <summary>
        /// Stops the last pipe server if the instance is collected before another launch.
        /// </summary>
        ~LiveClassLauncher()
        {
            _pipeServer?.StopServer();
        }

        private void ForceQuitLiveClass()
        {
            try
            {
                Process[] allProcesses = Process.GetProcesses();
                Process[] liveClassProcesses = allProcesses.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
                if (liveClassProcesses.Length > 0)
                {
                    // Because the catch is outside the loop, one failing Kill ends the loop, and
                    // the remaining processes are not killed.
                    foreach (var process in liveClassProcesses)
                    {
                        process.Kill();
                        _logger.LogDebug($"Killed process: {process.ProcessName} (ID: {process.Id})");
                    }
                }
                else
                {
                    _logger.LogDebug("No Process found to kill");
                }
            }
            catch(Exception e)
            {
                _logger.LogDebug(e, "error killing the process");
            }
        }

        public async Task<bool> LaunchLiveClass(string liveClassId, string? token, string? orgId, string? userId, string? phoneNumber, string? nameOfUser)
        {
            Process[] allProcesses = Process.GetProcesses();
            Process[] liveClassProcesses = allProcesses.Where(e => e.ProcessName.Contains(AppConstants.LIVE_CLASS_NAME)).ToArray();
            bool isStarted = liveClassProcesses.Length > 0;
            string deviceId = "";
            // The source of the device id is tried in order: first the motherboard serial, then
            // the processor id, then the UUID kept in storage, as the storage flags allow.
            if (await _storage.doesMoterboardIdWork())
            {
                deviceId = _uniqueIdHelper.GetMotherboardSerialNumber();
            }
            else if (await _storage.doesProcessorIdWork())
            {
                deviceId = _uniqueIdHelper.GetProcessorId();
            }
            else
            {
                deviceId = await _uniqueIdHelper.getUUIDInLast(_storage);
            }
            // Every running instance is killed before the new one starts.
            if (isStarted)
            {
                ForceQuitLiveClass();
            }

            if (_pipeServer!=null)
            {
                _pipeServer.StopServer();
                _pipeServer = null;
            }
            string appFolder = AppDomain.CurrentDomain.BaseDirectory;
            string applicationFolder = Path.Combine(appFolder, "LiveClasses");
            try
            {
                _launcher = new ProcessLauncher();
                var startInfo = new ProcessStartInfo($"LiveClasses/{AppConstants.LIVE_CLASS_NAME}.exe")
                {
                    WorkingDirectory = applicationFolder
                };

                // Fields are joined in a fixed order with the |#|#| separator; a null value
                // becomes an empty field, so there are always seven fields.
                var arguments = $"{liveClassId}|#|#|{token}|#|#|{orgId}|#|#|{userId}|#|#|{deviceId}|#|#|{phoneNumber}|#|#|{nameOfUser}";
                if (_pipeServer == null)
                {
                    _pipeServer = new NamedPipeServer("LiveClasses");
                    // The pipe server gets the arguments and starts on a thread-pool task before
                    // the process is launched; _launcherTask keeps a reference to that task.
                    _launcherTask = Task.Run(() => _pipeServer.StartServerAsync(arguments));
                }

                var startTime = DateTime.Now;
                var liveClass = Process.Start(startInfo);
                await ProgramVisibilityDetector.DetectVisiblity(liveClass);
                var endTime = DateTime.Now;
                var totalStartTime = (endTime - startTime).TotalSeconds;
                // For example, a launch that takes 45 seconds is logged and reported to the
                // server, while one that takes 30 seconds is not.
                if (totalStartTime > 40)
                {
                    _logger.LogWarning($"LiveClasses took more than 10 seconds to launch. Took: {totalStartTime} seconds");
                    await _errorLogReporter.LogError("Performance issue", "LiveClasses", $"LiveClasses took {totalStartTime} seconds");
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including one from Process.Start, is reported to the server log,
                // and the method returns false.
                await _errorLogReporter.LogError("error on LaunchLiveClass:LiveClassLauncher.cs", ex.Message, ex.StackTrace ?? "No stack trace generated");
                _logger.LogCritical(ex, "critical error while opening live class");
                return false;
            }
        }
    }
}
