/*
 * Probes every endpoint listed in a connection string by opening a connection to each one. The
 * policy in the parameters then turns the per-endpoint results into one health result, and a
 * warning is logged when that result is Unhealthy. The work is synchronous, so CheckAsync returns
 * a task that has already completed. Connections opened during checks are recorded in a list,
 * which Dispose walks once.
 */
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models;
using Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks.Models;
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Logging;
using RabbitMQ.Client;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks
{
	internal sealed class RabbitHealthCheckService : IRabbitHealthCheckService, IDisposable
	{
		private const string description = "Rabbit MQ servers availability checking.";

		private readonly List<IConnection> _connections;

		private readonly ILogger<RabbitHealthCheckService> _logger;

		private bool _isDisposed;

		public RabbitHealthCheckService(ILogger<RabbitHealthCheckService> logger)
		{
			_connections = new List<IConnection>();

			_logger = logger;
		}

		Task<CyvatraHealthCheckResult> IRabbitHealthCheckService.CheckAsync(RabbitHealthCheckParameters parameters, CancellationToken cancellationToken)
		{
			IReadOnlyCollection<RabbitCheckResult> results = Check(parameters);

			CyvatraHealthCheckResult result = CyvatraHealthCheckPolicy_Extensions.Process(parameters.Policy, results, description);

			if (result.Status == HealthStatus.Unhealthy)
			{
				_logger.LogWarning(result.Exception, "Problem with connection to RabbitMq.");
			}

			return Task.FromResult(result);
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Guarded by _isDisposed, so repeated calls do nothing. With disposing false, only the
		/// flag is set.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (_isDisposed)
			{
				return;
			}

			if (disposing)
			{
				if (_connections != null)
				{
					foreach (IConnection connection in _connections)
					{
						connection?.Dispose();
					}

					_connections.Clear();
				}
			}

			_isDisposed = true;
		}

		private IReadOnlyCollection<RabbitCheckResult> Check(RabbitHealthCheckParameters parameters)
		{
			RabbitCredentials credentials = RabbitCredentials.Parse(parameters.ConnectionString);
			// One factory serves all endpoints, so the credentials and the timeout are shared by
			// every probe.
			IConnectionFactory factory = CreateFactory(parameters, credentials);

			List<RabbitCheckResult> results = new List<RabbitCheckResult>();

			// Each endpoint is tried on its own. With three hosts of which one is down, the list
			// holds two successes and one failure for the policy to weigh.
			foreach (AmqpTcpEndpoint endpoint in credentials.AmqpTcpEndpoints)
			{
				RabbitCheckResult result = Check(factory, endpoint);

				results.Add(result);
			}

			return results;
		}

		private static IConnectionFactory CreateFactory(RabbitHealthCheckParameters parameters, RabbitCredentials credentials)
		{
			// A missing Timeout falls back to the client library's default connection timeout.
			ConnectionFactory factory = new ConnectionFactory
			{
				UserName = credentials.Username,
				Password = credentials.Password,

				AutomaticRecoveryEnabled = true,
				RequestedConnectionTimeout = parameters.Timeout ?? ConnectionFactory.DefaultConnectionTimeout
			};

			return factory;
		}

		private RabbitCheckResult Check(IConnectionFactory factory, AmqpTcpEndpoint endpoint)
		{
			try
			{
				using (IConnection connection = factory.CreateConnection(new[] { endpoint }))
				{
					_connections.Add(connection);

					return new RabbitCheckResult(endpoint);
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as an unreachable host, becomes a failed result instead of an
				// exception, so the remaining endpoints are still probed.
				_logger.LogError(ex, "Problem with connection to RabbitMQ endpoint {Endpoint}", endpoint);

				return new RabbitCheckResult(endpoint, ex);
			}
		}
	}
}
