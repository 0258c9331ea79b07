/*
 * Builds one health check per parameter set. All checks share the single injected service, so
 * several RabbitMQ targets can be checked with separate settings.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks
{
	internal sealed class RabbitHealthCheckFactory : IRabbitHealthCheckFactory
	{
		private readonly IRabbitHealthCheckService _service;

		public RabbitHealthCheckFactory(IRabbitHealthCheckService service)
		{
			_service = service;
		}

		IHealthCheck IRabbitHealthCheckFactory.Get(RabbitHealthCheckParameters parameters)
		{
			return new RabbitHealthCheck(_service, parameters);
		}
	}
}
