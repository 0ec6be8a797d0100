/*
 * Builds one TinyIoC container in the static constructor and registers the app's service types in
 * it. Both Resolve overloads pass straight through to that container.
 */
using System;
using BralaVik.Components;
using BralaVik.Helpers;
using BralaVik.Services.Interfaces;
using BralaVik.Services.Mocks;
using TinyIoC;

namespace BralaVik.Services
{
    public static class DependencyInjectionManager
    {
        public static bool UseMockService { get; private set; }

        public static TinyIoCContainer Container { get; private set; }

        // constructor
        static DependencyInjectionManager()
        {
            Container = new TinyIoCContainer();
            Container.Register<PdfHelper>();

            // Services Registration
            Container.Register<INavigationService, NavigationService>();

            Container.Register<IPopUpService, PopUpView>();
            // AsMultiInstance makes each Resolve return a new RegistrationService instead of one
            // shared instance.
            Container.Register<IRegistrationService, RegistrationService>().AsMultiInstance();
            // ILocationService resolves to LocationServiceMock.
            Container.Register<ILocationService, LocationServiceMock>().AsMultiInstance();            
  
        }

        public static void UpdateDependencies(bool useMockServices)
        {
        }

        // services resolver
        public static T Resolve<T>() where T : class
        {
            return Container.Resolve<T>();
        }

        // services resolver
        public static object Resolve(Type type)
        {
            return Container.Resolve(type);
        }
    }
}
