/*
 * Builds one SimpleInjector container per database. It registers the database context, the root
 * itself, the job factory, an AutoMapper mapper built from FrameworkBO's profiles, and the client
 * runtime context. It then registers each FrameworkBO interface that exactly one service-like
 * class implements. Callers resolve through GetInstance. CreateJobCompositionRoot gives a separate
 * root for another database. Dispose releases the container once.
 */
using System;
using System.Linq;
using System.Reflection;
using AppService.Frameworks.Core.Extensions;
using AppService.Frameworks.Core.Mappers;
using ApplicationServer.Interfaces.Jobs;
using AutoMapper;
using cyviRix.Framework.Context;
using cyviRix.Framework.Interfaces;
using cyviRix.FrameworkBO.Interfaces;
using cyviRix.FrameworkBO.Util.DependencyResolver;
using SimpleInjector;
using SimpleInjector.Advanced;

namespace ApplicationServer
{
    /// <summary>
    /// The program's composition root: every service, mapper profile and job of FrameworkBO, over one database.
    /// </summary>
    public sealed class CompositionRoot : ICompositionRoot, ICompositionRootFactory
    {
        private readonly Container _container = new Container();
        private bool _disposed;

        private CompositionRoot(IDBContext dbContext)
        {
            DBContext = dbContext;
            // With auto verification off, the container is not checked as a whole, so a
            // registration that cannot be built fails only when it is resolved.
            _container.Options.EnableAutoVerification = false;
            // Concrete classes can be resolved without a registration; Program gets
            // ReplicationScheduler this way.
            _container.Options.ResolveUnregisteredConcreteTypes = true;
            // Builds each class with its public constructor that has the most parameters, even
            // when a parameterless one also exists.
            _container.Options.ConstructorResolutionBehavior = new WidestConstructorBehavior();

            Assembly frameworkBO = typeof(IDependencyInjectionJob).Assembly;
            _container.RegisterInstance<IDBContext>(dbContext);
            _container.RegisterInstance<ICompositionRoot>(this);
            _container.RegisterInstance<ICompositionRootFactory>(this);
            _container.Register<IJobFactory, DependencyInjectionJobFactory>();
            IMapper mapper = new MapperConfiguration(cfg => cfg.AddMaps(frameworkBO)).CreateMapper();
            // This is a static setting, so every Build, including one made by
            // CreateJobCompositionRoot, replaces the mapper that MapperExtensions uses for the
            // whole process.
            MapperExtensions.Mapper = mapper;
            _container.RegisterInstance(mapper);
            // The lambda runs on each resolve, so callers get whatever
            // ClientRuntimeContext.CurrentRuntimeContext is at that moment.
            _container.Register<IClientRuntimeContext>(() => ClientRuntimeContext.CurrentRuntimeContext, Lifestyle.Transient);
            _container.Register(typeof(IAutoTypeMapper<,>), typeof(AutoTypeMapper<,>));

            // A service class is registered for each FrameworkBO interface that it alone implements. Classes that are
            // made with values (entities, per-user objects) are not services.
            Type[] classes = frameworkBO.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && IsService(t)).ToArray();
            foreach (Type service in frameworkBO.GetExportedTypes().Where(t => t.IsInterface && !t.IsGenericTypeDefinition))
            {
                // An interface with no implementing service class, or with two or more, is left
                // unregistered; with two candidates, for example, neither is registered.
                Type[] implementations = classes.Where(service.IsAssignableFrom).ToArray();
                // Interfaces that already have a registration from the lines above keep it.
                if (implementations.Length == 1 && !_container.GetCurrentRegistrations().Any(r => r.ServiceType == service))
                {
                    _container.Register(service, implementations[0], Lifestyle.Transient);
                }
            }
        }

        public IDBContext DBContext { get; }

        /// <summary>
        /// A class counts as a service when its widest public constructor takes only reference
        /// types other than string and types outside System.Data. For example, a constructor
        /// (IDBContext, Guid) fails the test because Guid is a value type. A class with no public
        /// constructor also fails.
        /// </summary>
        private static bool IsService(Type type)
        {
            ConstructorInfo constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            return constructor != null
                && constructor.GetParameters().All(p => !p.ParameterType.IsValueType && p.ParameterType != typeof(string)
                    && p.ParameterType.Namespace != "System.Data");
        }

        /// <summary>Builds the root that the program, its endpoints and the tests resolve services from.</summary>
        public static CompositionRoot Build(IDBContext dbContext)
        {
            return new CompositionRoot(dbContext);
        }

        public object GetInstance(Type type)
        {
            return _container.GetInstance(type);
        }

        public T GetInstance<T>() where T : class
        {
            return _container.GetInstance<T>();
        }

        public ICompositionRoot CreateJobCompositionRoot(IDBContext dbContext)
        {
            // The new root has its own container and must be disposed by whoever asks for it.
            // Building it also resets the static mapper.
            return Build(dbContext);
        }

        public void Dispose()
        {
            // A second Dispose returns here and does nothing.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _container.Dispose();
        }

        /// <summary>Services with a parameterless and a full constructor are built with the full one.</summary>
        private sealed class WidestConstructorBehavior : IConstructorResolutionBehavior
        {
            public ConstructorInfo TryGetConstructor(Type implementationType, out string errorMessage)
            {
                // The message is set before the lookup, but it matters only when no constructor is
                // returned.
                errorMessage = implementationType.Name + " has no public constructor.";
                // Constructors with the same widest parameter count stay in GetConstructors order,
                // and the first of them is taken.
                return implementationType.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            }
        }
    }
}
