using MelveVo.Plugin.Misc.BulkOrderProcessing.Factories;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Logger;
using MelveVo.Plugin.Misc.BulkOrderProcessing.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Services.Payments;

namespace MelveVo.Plugin.Misc.BulkOrderProcessing.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddScoped<PaymentResultAccessor>();
            services.AddScoped<IPaymentService, BulkPaymentService>();
            services.AddScoped<IBulkOrderDataService, BulkOrderDataService>();
            services.AddScoped<IAvsResultService, AvsResultService>();
            services.AddScoped<IFulfillmentCheckService, FulfillmentCheckService>();
            services.AddScoped<IIpLocationService, IpLocationService>();
            services.AddSingleton<ICityDatabaseDownloadService, CityDatabaseDownloadService>();
            services.AddScoped<IReviewRuleService, ReviewRuleService>();
            services.AddScoped<IBulkOrderProcessingService, BulkOrderProcessingService>();
            services.AddScoped<IBulkPdfService, BulkPdfService>();
            services.AddScoped<IBulkAddressValidationService, BulkAddressValidationService>();
            services.AddScoped<BulkOrderModelFactory>();
            services.AddScoped<BulkActionModelFactory>();
            services.AddScoped<TestDataPlugin>();
            
            services.AddScoped<ZENDATRALogger>(_ => new ZENDATRALogger(true));
        }

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {

        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 3000;
    }
}
