// Stand-in for the MvvmCross framework (not served): the IoC facade and container (MvvmCross.Platform,
// MvvmCross.Platform.IoC) with constructor injection and lazy singletons, as the core's callers use them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.IoC;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Platform
{
    /// <summary>
    /// Static facade over the current IoC container; the container is created on first use.
    /// </summary>
    public static class Mvx
    {
        private static MvxSimpleIoCContainer Container => MvxSimpleIoCContainer.Instance ?? MvxSimpleIoCContainer.Initialize();

        /// <summary>Registers an existing instance; a later registration of the same type replaces it.</summary>
        public static void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Container.RegisterSingleton(typeof(TInterface), theObject);
        }

        /// <summary>Returns the registered instance; throws when nothing is registered.</summary>
        public static TInterface Resolve<TInterface>() where TInterface : class
        {
            return (TInterface)Container.Resolve(typeof(TInterface));
        }

        /// <summary>Never throws: false and null when the type is not registered.</summary>
        public static bool TryResolve<TInterface>(out TInterface resolved) where TInterface : class
        {
            var found = Container.TryResolve(typeof(TInterface), out var instance);
            resolved = found ? (TInterface)instance : null;
            return found;
        }

        /// <summary>Builds a new instance through its one public constructor, resolving each parameter.</summary>
        public static object IocConstruct(Type type)
        {
            return Container.IocConstruct(type);
        }

        /// <summary>Forwards to the registered trace, if any.</summary>
        public static void Trace(MvxTraceLevel level, string message, params object[] args)
        {
            if (TryResolve(out IMvxTrace trace))
                trace.Trace(level, "mvx", message, args);
            else
                Debug.WriteLine(args.Length == 0 ? message : string.Format(message, args));
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// A thread-safe container of singletons and lazily built singletons.
    /// </summary>
    public class MvxSimpleIoCContainer
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Lazy<object>> _registrations = new Dictionary<Type, Lazy<object>>();

        public static MvxSimpleIoCContainer Instance { get; private set; }

        /// <summary>Starts a new, empty container and makes it the current one.</summary>
        public static MvxSimpleIoCContainer Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        public void RegisterSingleton(Type type, object instance)
        {
            lock (_lock)
                _registrations[type] = new Lazy<object>(() => instance);
        }

        /// <summary>Registers one shared instance, built on first resolve.</summary>
        public void RegisterLazySingleton(Type type, Lazy<object> instance)
        {
            lock (_lock)
                _registrations[type] = instance;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Lazy<object> registration;
            lock (_lock)
                _registrations.TryGetValue(type, out registration);
            resolved = registration?.Value;
            return registration != null;
        }

        public object Resolve(Type type)
        {
            if (TryResolve(type, out var resolved))
                return resolved;
            throw new InvalidOperationException($"Failed to resolve type {type.FullName}");
        }

        public object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Single();
            var arguments = constructor.GetParameters().Select(parameter =>
            {
                if (TryResolve(parameter.ParameterType, out var argument))
                    return argument;
                throw new InvalidOperationException($"Failed to construct {type.Name}: parameter {parameter.Name} of type {parameter.ParameterType.FullName} is not registered");
            }).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    /// <summary>
    /// Registration by naming convention.
    /// </summary>
    public static class MvxTypeExtensions
    {
        public class ServiceTypeAndImplementationTypePair
        {
            public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
            {
                ServiceTypes = serviceTypes;
                ImplementationType = implementationType;
            }

            public List<Type> ServiceTypes { get; }
            public Type ImplementationType { get; }
        }

        /// <summary>Types of the assembly that are not abstract and have a public instance constructor.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && !t.IsAbstract && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        /// <summary>Every interface of a pair resolves to one shared instance, built on first resolve.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var container = MvxSimpleIoCContainer.Instance ?? MvxSimpleIoCContainer.Initialize();
            foreach (var pair in pairs.Where(p => p.ServiceTypes.Any()))
            {
                var implementationType = pair.ImplementationType;
                var instance = new Lazy<object>(() => container.IocConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    container.RegisterLazySingleton(serviceType, instance);
            }
        }
    }
}

namespace MvvmCross.Platform.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, Func<string> message);
        void Trace(MvxTraceLevel level, string tag, string message);
        void Trace(MvxTraceLevel level, string tag, string message, params object[] args);
    }
}

namespace MvvmCross.Platform.Core
{
    /// <summary>The platform's UI thread, as the host supplies it.</summary>
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    /// <summary>
    /// Actions go to the registered UI-thread dispatcher; headless, with none registered, they run inline on the
    /// calling thread.
    /// </summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action)
        {
            if (Mvx.TryResolve(out IMvxMainThreadDispatcher dispatcher))
                dispatcher.RequestMainThreadAction(action);
            else
                action();
        }
    }
}
