/*
 * Registers the application's view model types in the MVVM Light SimpleIoc container and exposes
 * each one as a property that XAML can bind to. The constructor must run before any property is
 * read. It points ServiceLocator at SimpleIoc.Default and registers the types that the getters
 * resolve. Each getter asks the container for the default instance, which SimpleIoc creates on
 * first request and returns again afterwards. As a result, all bindings through these properties
 * share one instance per type.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;

namespace RentaVex.ViewModels
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // Without this provider, ServiceLocator.Current has no container to resolve the
            // getters from.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Each type is registered without immediate creation, so a view model is built on its
            // first GetInstance call.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<HomeViewModel>();
            SimpleIoc.Default.Register<ConfigViewModel>();
            SimpleIoc.Default.Register<ProtectViewModel>();
            SimpleIoc.Default.Register<SystemViewModel>();
            SimpleIoc.Default.Register<LogViewModel>();
            SimpleIoc.Default.Register<OutputViewModel>();
            SimpleIoc.Default.Register<ListViewModel>();

            SimpleIoc.Default.Register<MultiChannelViewModel>();

        }
        public MainViewModel MainVm => ServiceLocator.Current.GetInstance<MainViewModel>();
        public HomeViewModel HomeVm => ServiceLocator.Current.GetInstance<HomeViewModel>();
        public ConfigViewModel CfgVm => ServiceLocator.Current.GetInstance<ConfigViewModel>();
        public ProtectViewModel ProtVm => ServiceLocator.Current.GetInstance<ProtectViewModel>();
        public SystemViewModel SysVm => ServiceLocator.Current.GetInstance<SystemViewModel>();
        public LogViewModel LogVm => ServiceLocator.Current.GetInstance<LogViewModel>();
        public OutputViewModel OutputVm => ServiceLocator.Current.GetInstance<OutputViewModel>();
        public ListViewModel ListVm => ServiceLocator.Current.GetInstance<ListViewModel>();

        public MultiChannelViewModel MultiVm => ServiceLocator.Current.GetInstance<MultiChannelViewModel>();

        public static void Cleanup()
        {
            
        }
    }
}
