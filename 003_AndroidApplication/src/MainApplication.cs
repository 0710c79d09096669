/*
 * Sets up the app-wide Unity container when Android constructs the application object, registering
 * the Bluetooth types between CreateContainer and BuildContainer. When the application is created,
 * it binds the device-scanning background service; other code reaches the container through the
 * static DIContainer property.
 */
using System;
using Android.App;
using Android.Runtime;
using ClientApplication;
using AndroidApplication.Services.DeviceScanning;
using AndroidApplication.Services.Bluetooth;
using Android.Content;
using Unity;

namespace AndroidApplication
{
   [Application(Debuggable = false)]
   public class MainApplication : Application
   {
      #region Private Fields


      DeviceScannerBackgroundServiceConnection backgrondServiceConnection;

      #endregion

      public static IUnityContainer DIContainer
      {
         get => DependencyInjection.Container;
      }

      public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) 
         : base(javaReference, transfer)
      {
         DependencyInjection.CreateContainer();

         // Register each platform specific service for the main application
         DIContainer.RegisterType<IBluetoothService, BluetoothService>();
         DIContainer.RegisterType<BluetoothDeviceReceiver, BluetoothDeviceReceiver>();

         DependencyInjection.BuildContainer();

      }

      public override void OnCreate()
      {
         base.OnCreate();

         // The connection is created only once, so any later OnCreate call reuses the same object.
         if (backgrondServiceConnection == null)
         {
            backgrondServiceConnection = new DeviceScannerBackgroundServiceConnection();
         }

         var intent = new Intent(this, typeof(DeviceScannerBackgroundService));
         // Bind.AutoCreate makes Android create the service if it is not already running.
         BindService(intent, backgrondServiceConnection, Bind.AutoCreate);
      }
   }
}
