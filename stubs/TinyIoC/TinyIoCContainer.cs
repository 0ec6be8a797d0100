// Stands in for TinyIoC's TinyIoCContainer: registrations, singletons, constructor injection and unregistered concrete classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TinyIoC
{
    public class TinyIoCResolutionException : Exception
    {
        public TinyIoCResolutionException(Type type, Exception innerException = null)
            : base("Unable to resolve type: " + type.FullName, innerException)
        {
        }
    }

    public class TinyIoCContainer
    {
        readonly object _gate = new object();
        readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// Registers a concrete class as itself; it is built anew for each Resolve.
        /// </summary>
        public RegisterOptions Register<RegisterType>() where RegisterType : class
        {
            return Register(typeof(RegisterType), typeof(RegisterType));
        }

        /// <summary>
        /// Registers an implementation for a type; an interface or abstract type resolves to one
        /// shared instance unless AsMultiInstance is called, a concrete type to a new instance.
        /// </summary>
        public RegisterOptions Register<RegisterType, RegisterImplementation>()
            where RegisterType : class
            where RegisterImplementation : class, RegisterType
        {
            return Register(typeof(RegisterType), typeof(RegisterImplementation));
        }

        RegisterOptions Register(Type registerType, Type implementation)
        {
            var registration = new Registration(implementation,
                registerType.IsInterface || registerType.IsAbstract);
            lock (_gate)
                _registrations[registerType] = registration;
            return new RegisterOptions(registration);
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        /// <summary>
        /// Asking for TinyIoCContainer itself builds a new, empty container here, because nothing
        /// registers it; TinyIoC registers each container as itself, so there it resolves to the
        /// same container.
        /// </summary>
        public object Resolve(Type resolveType)
        {
            if (resolveType == null)
                throw new ArgumentNullException(nameof(resolveType));

            Registration registration;
            lock (_gate)
                _registrations.TryGetValue(resolveType, out registration);

            if (registration != null)
                return registration.GetInstance(this);

            if (IsConstructible(resolveType))
                return Construct(resolveType);

            throw new TinyIoCResolutionException(resolveType);
        }

        bool CanResolve(Type type, HashSet<Type> visiting)
        {
            Registration registration;
            lock (_gate)
                _registrations.TryGetValue(type, out registration);
            var implementation = registration?.Implementation ?? type;
            if (registration == null && !IsConstructible(implementation))
                return false;
            if (registration != null && registration.HasInstance)
                return true;
            if (!visiting.Add(implementation))
                return false;
            try
            {
                return GetConstructors(implementation)
                    .Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
            }
            finally
            {
                visiting.Remove(implementation);
            }
        }

        /// <summary>
        /// Func&lt;T&gt; and IEnumerable&lt;T&gt; parameters fail here: a delegate is only
        /// constructible through an IntPtr argument, and an interface needs a registration. TinyIoC
        /// supplies such factories and collections of registrations on its own.
        /// </summary>
        static bool IsConstructible(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string)
                && !type.IsGenericTypeDefinition && GetConstructors(type).Any();
        }

        static IEnumerable<ConstructorInfo> GetConstructors(Type type)
        {
            return type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
        }

        internal object Construct(Type implementation)
        {
            // The greediest public constructor whose parameters can all be resolved.
            var constructor = GetConstructors(implementation)
                .FirstOrDefault(c => c.GetParameters()
                    .All(p => CanResolve(p.ParameterType, new HashSet<Type> { implementation })));
            if (constructor == null)
                throw new TinyIoCResolutionException(implementation);

            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new TinyIoCResolutionException(implementation, e.InnerException);
            }
        }
    }

    public sealed class RegisterOptions
    {
        readonly Registration _registration;

        internal RegisterOptions(Registration registration)
        {
            _registration = registration;
        }

        /// <summary>Each Resolve builds a new instance.</summary>
        public RegisterOptions AsMultiInstance()
        {
            _registration.Singleton = false;
            return this;
        }
    }

    sealed class Registration
    {
        readonly object _gate = new object();
        object _instance;

        public Registration(Type implementation, bool singleton)
        {
            Implementation = implementation;
            Singleton = singleton;
        }

        public Type Implementation { get; }

        public bool Singleton { get; set; }

        public bool HasInstance => Singleton && _instance != null;

        public object GetInstance(TinyIoCContainer container)
        {
            if (!Singleton)
                return container.Construct(Implementation);
            lock (_gate)
                return _instance ?? (_instance = container.Construct(Implementation));
        }
    }
}
