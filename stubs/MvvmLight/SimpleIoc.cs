// Stand-in for MVVM Light (GalaSoft.MvvmLight, not served by any registry): the SimpleIoc container that
// ViewModelLocator registers its view models in and hands to CommonServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>One instance per registered type (and key), made with its public parameterless constructor on first request.</summary>
    public class SimpleIoc : IServiceLocator
    {
        public static SimpleIoc Default { get; } = new SimpleIoc();

        readonly object gate = new object();
        readonly HashSet<Type> registered = new HashSet<Type>();
        readonly Dictionary<(Type, string), object> instances = new Dictionary<(Type, string), object>();

        public void Register<T>() where T : class
        {
            lock (gate)
                registered.Add(typeof(T));
        }

        public object GetInstance(Type serviceType)
        {
            return GetInstance(serviceType, null);
        }

        public object GetInstance(Type serviceType, string key)
        {
            lock (gate)
            {
                if (!registered.Contains(serviceType))
                    throw new ActivationException("Type not registered: " + serviceType.FullName);
                if (!instances.TryGetValue((serviceType, key), out var instance))
                {
                    // This stub always uses the parameterless constructor. MVVM Light's SimpleIoc
                    // resolves constructor parameters from the container.
                    instance = Activator.CreateInstance(serviceType);
                    instances[(serviceType, key)] = instance;
                }
                return instance;
            }
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            lock (gate)
            {
                GetInstance(serviceType);
                return instances.Where(p => p.Key.Item1 == serviceType).Select(p => p.Value).ToList();
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService), null);
        }

        public TService GetInstance<TService>(string key)
        {
            return (TService)GetInstance(typeof(TService), key);
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return GetAllInstances(typeof(TService)).Cast<TService>().ToList();
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            lock (gate)
                return registered.Contains(serviceType) ? GetInstance(serviceType) : null;
        }
    }
}
