/*
 * Starts the app as a single instance, marked by a named mutex, and sends unhandled exceptions
 * from the dispatcher, app domain and task scheduler to ExceptionHandler. A normal start that
 * finds the mutex taken brings the other process forward instead. A start in admin mode polls for
 * the mutex, because the instance that relaunched it still holds the mutex until it exits. RunApp
 * either shows the main window or relaunches elevated and returns, and OnStartup then shuts the
 * application down.
 */
using BrutalLegendModManager.Utilities;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Process = System.Diagnostics.Process;

namespace BrutalLegendModManager
{
  public partial class App : Application
  {
    /// <summary>
    /// Holding this mutex open inside a using block is what marks a running instance to later
    /// starts.
    /// </summary>
    private const string appMutexName = "BrutalLegendModManager-SingleInstance";

    protected override void OnStartup(System.Windows.StartupEventArgs e)
    {
      base.OnStartup(e);

      Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
      this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

      try
      {
        var cmdArgs = new CommandArgs(e.Args);

        if (cmdArgs.InAdminMode)
        {
          var ranMainWindow = false;

          // Tries 15 times a second apart, so the elevated instance waits about 15 seconds for the
          // launching instance to exit and release the mutex.
          for (int i = 0; i < 15; i++)
          {
            // notExists is true only when this call created the mutex; otherwise the using block
            // disposes the handle before the next try.
            using (var mutex = new Mutex(false, appMutexName, out bool notExists))
            {
              if (notExists)
              {
                ranMainWindow = true;
                RunApp(cmdArgs);
                break;
              }
            }

            if (!ranMainWindow)
              System.Threading.Thread.Sleep(1000);
          }

          if (!ranMainWindow)
          {
            throw new Exception("Another instance of the application is already running.");
          }
        }
        else
        {
          using (var mutex = new Mutex(false, appMutexName, out bool notExists))
          {
            if (notExists)
            {
              RunApp(cmdArgs);
            }
            else
            {
              if (!SwitchToExistingProcess())
              {
                throw new Exception("Another instance of the application is already running, but the application is not able to display it.");
              }
            }
          }
        }
      }
      finally
      {
        // Runs after the main window closes, after an elevation relaunch and when startup throws,
        // so this process does not stay alive afterwards.
        Application.Current?.Shutdown();
      }
    }

    private bool SwitchToExistingProcess()
    {
      var curProcess = Process.GetCurrentProcess();

      var otherProcess = Process.GetProcessesByName(curProcess.ProcessName)
        .FirstOrDefault(x => x.Id != curProcess.Id);

      // The result of SetForegroundWindow is not checked, so finding another process is enough to
      // return true.
      if (otherProcess != null)
      {
        WinApiCommands.SetForegroundWindow(otherProcess.MainWindowHandle);
        return true;
      }

      return false;
    }

    private void RunApp(CommandArgs args)
    {
      Ensure.ArgNotNull(args, nameof(args));

      MainSettings mainSettings = null;
      var settingsNeeded = false;

      try
      {
        mainSettings = MainSettings.FromFileIfFound();

        if (!mainSettings.FirstRun)
          mainSettings.EnsureAllDirectoriesExist();
      }
      catch (Exception ex)
      {
        settingsNeeded = true;
        // Keeps settings that loaded but failed the directory check; only a failed load falls back
        // to defaults.
        mainSettings = mainSettings ?? MainSettings.MakeDefault();
        ExceptionHandler.HandleException(ex);
      }

      Window windowToRun = null;

      try
      {
        if (settingsNeeded || mainSettings.FirstRun)
        {
          var settingsWindow = new SettingsWindow(mainSettings, null);
          settingsWindow.ShowDialog();

          // Settings are read back from disk after the dialog closes; if this read or the
          // directory check throws, the catch below reports it and no window opens.
          mainSettings = MainSettings.FromFileOrFail();
          mainSettings.EnsureAllDirectoriesExist();
        }

        // In admin mode this process is already the relaunched one, so it resumes without asking
        // AdminModeCheck again.
        var adminSwitch = args.InAdminMode ? AdminSwitch.Resume :
          AdminModeCheck.GetMode(mainSettings.BrutalDirs.PacksDir);

        switch (adminSwitch)
        {
          case AdminSwitch.Switch:
            using (var curProcess = Process.GetCurrentProcess())
            {
              // windowToRun stays null, so this instance returns, releases the mutex and shuts
              // down, letting the elevated instance's polling loop acquire it.
              AdminModeCheck.LaunchAdminMode(curProcess);
            }
            break;

          case AdminSwitch.Resume:
            windowToRun = new MainWindow(mainSettings);
            break;
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.HandleException(ex);
      }

      windowToRun?.ShowDialog();
    }

    private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
      ExceptionHandler.HandleException(e?.Exception);
      e.SetObserved();
    }

    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      // An ExceptionObject that is not an Exception arrives as null; this event cannot stop the
      // process from terminating.
      ExceptionHandler.HandleException(e.ExceptionObject as Exception);
    }

    void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      // Both handlers see the same exception; the one that runs second leaves it be.
      if (e.Handled)
        return;

      ExceptionHandler.HandleException(e.Exception);
      e.Handled = true;
    }

    private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      // Both handlers see the same exception; the one that runs second leaves it be.
      if (e.Handled)
        return;

      ExceptionHandler.HandleException(e.Exception);
      e.Handled = true;
    }
  }
}
