/*
 * Creates a framework health check bound to one set of RabbitMQ check parameters.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks
{
	public interface IRabbitHealthCheckFactory
	{
        IHealthCheck Get(RabbitHealthCheckParameters parameters);
    }
}
