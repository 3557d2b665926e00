// Stand-in for MvvmCross (not served here): the static IoC container Mvx (singletons, lazy singletons,
// types, constructor injection) and MvxPropertyInjector (named by the linker hints only).
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly Dictionary<Type, Func<object>> mResolvers = new Dictionary<Type, Func<object>>();

        public static T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>
        /// A missing registration throws InvalidOperationException in this stub, unlike MvvmCross,
        /// which throws its own MvxIoCResolveException.
        /// </summary>
        public static object Resolve(Type type) =>
            TryResolve(type, out var result) ? result : throw new InvalidOperationException("Mvx: nothing is registered for " + type.FullName);

        public static bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var result);
            resolved = result as T;
            return found;
        }

        public static bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (mResolvers)
            {
                mResolvers.TryGetValue(type, out resolver);
            }

            resolved = resolver?.Invoke();
            return resolver != null;
        }

        public static void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class => Register(typeof(TInterface), () => theObject);

        public static void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class =>
            Register(typeof(TInterface), Lazy(() => theConstructor()));

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface =>
            Register(typeof(TInterface), Lazy(() => IocConstruct(typeof(TType))));

        public static void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public static void RegisterType(Type tFrom, Type tTo) => Register(tFrom, () => IocConstruct(tTo));

        public static T IocConstruct<T>() where T : class => (T)IocConstruct(typeof(T));

        /// <summary>Public constructor with most parameters; unregistered optional ones take their default.</summary>
        public static object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException("Mvx: no public constructor on " + type.FullName);
            return constructor.Invoke(constructor.GetParameters().Select(p => TryResolve(p.ParameterType, out var value) ? value
                : p.HasDefaultValue ? p.DefaultValue
                : throw new InvalidOperationException("Mvx: cannot resolve " + p.ParameterType.FullName + " for " + type.FullName)).ToArray());
        }

        private static void Register(Type type, Func<object> resolver)
        {
            lock (mResolvers)
            {
                mResolvers[type] = resolver;
            }
        }

        private static Func<object> Lazy(Func<object> factory)
        {
            object instance = null;
            var gate = new object();
            return () =>
            {
                lock (gate)
                {
                    return instance = instance ?? factory();
                }
            };
        }
    }
}

namespace MvvmCross.Platform.IoC
{
    /// <summary>
    /// This class is empty here, unlike MvvmCross's MvxPropertyInjector, which fills an object's
    /// properties with values resolved from the container.
    /// </summary>
    public class MvxPropertyInjector
    {
    }
}
