// Stand-in for the maker's Common.AspNetCore library, which no registry here serves. Only the members
// that src/ calls: scoped resolution, assembly scanning, JSON values in the distributed cache and a
// user's claims.
using System.Reflection;
using System.Security.Claims;
using System.Text.Json;
using Common.AspNetCore.Models;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.DependencyInjection;

namespace Common.AspNetCore.Models
{
    public class UserIdentity
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Name { get; set; }
        public bool IsSystem { get; set; }
        public string Time { get; set; }
    }
}

namespace Common.AspNetCore.Helpers
{
    public static class IdentityHelper
    {
        /// <summary>
        /// One claim per member of the identity, named after the member.
        /// </summary>
        public static List<Claim> ToClaims(UserIdentity userIdentity) =>
        [
            new(nameof(UserIdentity.Id), userIdentity.Id ?? ""),
            new(nameof(UserIdentity.Username), userIdentity.Username ?? ""),
            new(nameof(UserIdentity.Name), userIdentity.Name ?? ""),
            new(nameof(UserIdentity.IsSystem), userIdentity.IsSystem.ToString()),
            new(nameof(UserIdentity.Time), userIdentity.Time ?? ""),
        ];
    }
}

namespace Common.AspNetCore.Extensions
{
    public static class ServiceProviderExtensions
    {
        /// <summary>
        /// Resolves T from a new scope, which lives as long as the service is used.
        /// </summary>
        public static T GetScopeService<T>(this IServiceProvider provider) where T : notnull => provider.CreateScope().ServiceProvider.GetRequiredService<T>();

        /// <summary>
        /// Registers, scoped and as itself, each concrete class of the assemblies that the predicate
        /// accepts.
        /// </summary>
        public static IServiceCollection RegisterAssemblyTypes(this IServiceCollection services, Func<Type, bool> predicate, params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(LoadableTypes).Where(e => e.IsClass && !e.IsAbstract && !e.IsGenericTypeDefinition && predicate(e)))
            {
                services.AddScoped(type);
            }
            return services;
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t is not null);
            }
        }
    }

    /// <summary>
    /// Values kept in the distributed cache as JSON; a miss gives default.
    /// </summary>
    public static class DistributedCacheExtensions
    {
        public static T Get<T>(this IDistributedCache cache, string key) => Read<T>(cache.Get(key));

        public static async Task<T> GetAsync<T>(this IDistributedCache cache, string key) => Read<T>(await cache.GetAsync(key));

        public static void Set<T>(this IDistributedCache cache, string key, T value) => cache.Set(key, JsonSerializer.SerializeToUtf8Bytes(value), new DistributedCacheEntryOptions());

        public static Task SetAsync<T>(this IDistributedCache cache, string key, T value) => cache.SetAsync(key, JsonSerializer.SerializeToUtf8Bytes(value), new DistributedCacheEntryOptions());

        private static T Read<T>(byte[] bytes) => bytes is null ? default : JsonSerializer.Deserialize<T>(bytes);
    }
}
