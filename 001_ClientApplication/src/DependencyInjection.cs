/*
 * Sets up one Unity container and publishes it through the common service locator, so code
 * resolving by constructor injection and code resolving through ServiceLocator sees the same
 * registrations. CreateContainer must run before BuildContainer, because registration writes into
 * Container. The repositories, filter, model connector and push handler are singletons, so every
 * consumer shares one instance and one model cache. Controllers, remote proxies, storage manager
 * and validator get a fresh instance on each resolve.
 */
using ClientApplication.Controller.Input;
using ClientApplication.Controller.Login;
using ClientApplication.Controller.Devices;
using ClientApplication.Controller.UserSettings;
using ClientApplication.Controller.Persistence;
using ClientApplication.Controller.Persistence.ServerConnector;
using ClientApplication.Controller.Persistence.Storage;
using ClientApplication.Model.Devcice;
using ClientApplication.Model.Filter;
using ClientApplication.Model.Location;
using ClientApplication.Model.Serverpush;
using ClientApplication.Model.User;
using CommonServiceLocator;
using Unity;
using Unity.ServiceLocation;

namespace ClientApplication
{
    public static class DependencyInjection
    {
        /// <summary>
        /// Null until CreateContainer runs.
        /// </summary>
        public static IUnityContainer Container { get; private set; }

        public static void CreateContainer()
        {
            Container = new UnityContainer();
        }

        public static void BuildContainer()
        {
            RegisterServicesForDependencyInjection();
               
            // The locator wraps the same container, so anything registered on Container later is
            // also visible through it.
            var locator = new UnityServiceLocator(Container);

            // The provider lambda captures one locator, so every ServiceLocator.Current call
            // returns that same instance.
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        private static void RegisterServicesForDependencyInjection()
        {
            Container.RegisterType<ILoginController, LoginController>();
            Container.RegisterType<IDevicesController, DevicesController>();
            Container.RegisterType<IUserSettingsController, UserSettingsController>();
            

            Container.RegisterType<IDeviceRemoteProxy, DeviceServerControllerRemoteProxy>();
            Container.RegisterType<ILocatorRemoteProxy, LocatorServerControllerRemoteProxy>();
            Container.RegisterType<IUserRemoteProxy, UserServerControllerRemoteProxy>();
            // One shared connector instance for all proxies and repositories that ask for it.
            Container.RegisterSingleton<IClientModelConnector, ClientModelConnector>();

            Container.RegisterType<ILocalStorageManager, LocalStorageManager>();

            // Singletons here matter because each repository keeps its cache in memory;
            // per-resolve instances would each start empty.
            Container.RegisterSingleton<IUserRepository, UserRepository>();
            Container.RegisterSingleton<IDeviceRepository, DeviceRepository>();
            Container.RegisterSingleton<IReportObservationRepository, ReportObservationRepository>();
            Container.RegisterSingleton<IObservationRepository, ObservationRepository>();

            Container.RegisterSingleton<IFilter, Filter>();

            Container.RegisterType<IInputValidater, InputValidater>();

            //Network
            Container.RegisterSingleton<IServerPushHandler, ServerPushHandler>();
        }
    }
}
