using Microsoft.Extensions.DependencyInjection;

namespace O365SyncService.Helpers
{
    public static class LazyResolution
    {
        /// <summary>
        /// Makes Lazy&lt;T&gt; resolvable from the container; T is resolved on the first access to Value.
        /// </summary>
        public static IServiceCollection AddLazyResolution(this IServiceCollection services) =>
            services.AddTransient(typeof(Lazy<>), typeof(LazilyResolved<>));

        private class LazilyResolved<T> : Lazy<T>
        {
            public LazilyResolved(IServiceProvider provider) : base(() => provider.GetRequiredService<T>())
            {
            }
        }
    }
}
