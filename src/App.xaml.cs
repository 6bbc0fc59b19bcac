/*
 * Registers services with DependencyService, then stops start-up when another launcher instance is
 * running and settings disallow multiple instances; otherwise it builds the GamePage, showing and
 * logging any failure.
 */
using Launcher.Models;
using Launcher.Services;
using Launcher.Views;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher
{
    public partial class App : Application
    {
        public App()
        {
            // These registrations must come before the Get calls below, which resolve the
            // interfaces these types implement.
            DependencyService.Register<ErrorLogger>();
            DependencyService.Register<MockDataStore>();
            DependencyService.Register<JsonSettings>();
            DependencyService.Register<ProcessManager>();
            DependencyService.Register<UriOpener>();

            if (DependencyService.Get<IManageProcesses>().IsAlreadyRunning() && DependencyService.Get<ISettings>().Load().AllowMultipleInstances == false)
            {
                DependencyService.Get<IErrorMessage>().ShowError("An instance of the launcher is already running. You can disable this check in settings.");
                // The null-conditional call skips closing when no ICloseApplication implementation
                // resolves.
                DependencyService.Get<ICloseApplication>()?.CloseApplication();
                // Returning here leaves MainPage unset.
                return;
            }

            IErrorLogger logger = DependencyService.Get<IErrorLogger>();

            try
            {
                InitializeComponent();
                MainPage = new GamePage();
            }
            catch (Exception e)
            {
                // If InitializeComponent or GamePage throws, MainPage stays unassigned.
                DependencyService.Get<IErrorMessage>().ShowError("Unexpected Error: " + e.Message);
                logger.ErrorException("Uncaught Exception", e);
            }
        }

        /// <summary>
        /// Lifecycle hooks are intentionally empty.
        /// </summary>
        protected override void OnStart()
        {
            
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

    }
}
