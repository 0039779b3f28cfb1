/*
 * Attaches a transaction interceptor that reports data changes to a context options builder, and
 * hands that same interceptor back to the caller.
 */
using Microsoft.EntityFrameworkCore;
using Weldeza.Shared.Models.Services;

namespace Weldeza.Storage.EntityFramework.Extensions
{
    internal static class DbContextOptionsBuilderExtensions
    {
        public static DbContextOptionsBuilder AddDataChangeNotifier(
            this DbContextOptionsBuilder builder,
            IDataChangeNotificationService dataChangeService,
            out DataChangeNotifierTransactionInterceptor interceptor
        )
        {
            // With no service, nothing is registered and the out value is null, so callers must
            // check it before use.
            if (dataChangeService is null)
            {
                interceptor = null;
                return builder;
            }

            interceptor = new DataChangeNotifierTransactionInterceptor(dataChangeService);
            return builder.AddInterceptors(interceptor);
        }
    }
}
