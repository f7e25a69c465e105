/*
 * Starts the host: it initialises GTK, hands off to a running instance when one takes the
 * arguments, registers one implementation for each service interface, and opens the default data
 * source. It then runs the GTK main loop while taking arguments from later instances, and stops
 * listening and disposes the application manager once the loop returns.
 */
using System;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Example
{
    /// <summary>
    /// The host's part: GTK, the services under their interfaces, then the application's name
    /// and version.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            Gtk.Application.Init();

            // An instance that already listens takes the arguments, and this one ends.
            if (ApplicationManager.OpenOtherInstance(args))
            {
                Console.WriteLine("The running instance took the arguments.");
                return 0;
            }

            // Registration must come before the Resolve call below, which looks up
            // IDataSourceService in the container.
            ServiceContainer.Register<IAddOnService>(new AddOnService());
            ServiceContainer.Register<IAdvancedSearchService>(new AdvancedSearchService());
            ServiceContainer.Register<ICyberArkAimService>(new CyberArkAimService());
            ServiceContainer.Register<IDataEntryConnectionTypeService>(new DataEntryConnectionTypeService());
            ServiceContainer.Register<IDataSourceService>(new DataSourceService());
            ServiceContainer.Register<IDataSourceTypeService>(new DataSourceTypeService());
            ServiceContainer.Register<IDocumentTypeService>(new DocumentTypeService());
            ServiceContainer.Register<IDomainService>(new DomainService());
            ServiceContainer.Register<IErrorService>(new ErrorService());
            ServiceContainer.Register<IEventService>(new EventService());

            Console.WriteLine($"{ApplicationManager.ApplicationName} {ApplicationManager.Version}");

            var dataSource = ServiceContainer.Resolve<IDataSourceService>().GetDefaultDataSource();
            Managers.DataSourceManager.OpenDataSource(dataSource);
            Console.WriteLine($"Data source: {dataSource.Name}");

            // Takes the arguments of later instances while the main loop runs, until Ctrl+C.
            Client.RPC.RDMCommunicator.Listen(received => Console.WriteLine($"Another instance handed: {string.Join(", ", received)}"));
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling keeps the process from ending at once. ApplicationManager.Exit is
                // left to end the main loop, so the clean-up after Run still executes.
                e.Cancel = true;
                ApplicationManager.Exit();
            };
            Console.WriteLine("Listening for other instances; Ctrl+C ends.");
            Gtk.Application.Run();
            // Listening stops only after the main loop has returned.
            Client.RPC.RDMCommunicator.StopListening();
            ApplicationManager.Dispose();

            return 0;
        }
    }
}
