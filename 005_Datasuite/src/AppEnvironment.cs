using System;
using AutoMapper;

namespace Datasuite
{
    /// <summary>
    /// Where the program keeps its data.
    /// </summary>
    public interface IEnvironment
    {
        string DatabaseConnectionString { get; }
    }

    public class AppEnvironment : IEnvironment
    {
        /// <summary>The program keeps its records in files, not in a database, so this is empty.</summary>
        public string DatabaseConnectionString => string.Empty;
    }

    public static class MappingProfiles
    {
        /// <summary>
        /// Registers the AutoMapper profiles from entities to view models. The program converts its
        /// records with its own IMapping classes, so there is no profile to add.
        /// </summary>
        public static void RegisterEntityToViewModelProfiles(this IMapperConfigurationExpression configuration, string databaseConnectionString)
        {
        }
    }

    /// <summary>
    /// Hands out the shared objects (the mapper) to code that is not built by the container.
    /// </summary>
    public static class DependencyResolver
    {
        private static Func<Type, object> _resolver;

        public static void SetResolver(Func<Type, object> resolver)
        {
            _resolver = resolver;
        }
    }
}
