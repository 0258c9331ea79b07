/*
 * Adapts the health check service to the Microsoft IHealthCheck interface and holds one parameter
 * set for each registered check.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.Threading;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks
{
	internal sealed class RabbitHealthCheck : IHealthCheck
	{
		private readonly IRabbitHealthCheckService _service;
		private readonly RabbitHealthCheckParameters _parameters;

		internal RabbitHealthCheck(IRabbitHealthCheckService service, RabbitHealthCheckParameters parameters)
		{
			_service = service;
			_parameters = parameters;
		}

		/// <summary>
		/// Every call runs a fresh probe with the stored parameters. The explicit cast relies on a
		/// conversion defined for CyvatraHealthCheckResult to produce the framework's result.
		/// </summary>
		async Task<HealthCheckResult> IHealthCheck.CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken)
		{
            CyvatraHealthCheckResult result = await _service.CheckAsync(_parameters, cancellationToken);

			return (HealthCheckResult)result;
		}
	}
}
