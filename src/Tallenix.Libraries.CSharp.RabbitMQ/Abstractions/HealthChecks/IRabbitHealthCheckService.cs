/*
 * Runs one RabbitMQ availability check with the given parameters and returns the combined result
 * for all probed endpoints.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using System.Threading;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks
{
	public interface IRabbitHealthCheckService
	{
		Task<CyvatraHealthCheckResult> CheckAsync(RabbitHealthCheckParameters parameters, CancellationToken cancellationToken);
	}
}
