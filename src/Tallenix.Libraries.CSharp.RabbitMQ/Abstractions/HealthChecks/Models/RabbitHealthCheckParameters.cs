/*
 * Carries the connection string and policy for a RabbitMQ health check; both are fixed at
 * construction and stored without null checks.
 */
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.HealthChecks.Models
{
	public sealed class RabbitHealthCheckParameters
	{
		public RabbitHealthCheckParameters(string connectionString, CyvatraHealthCheckPolicy policy)
		{
			ConnectionString = connectionString;
			Policy = policy;
		}

		public string ConnectionString { get; }
		public CyvatraHealthCheckPolicy Policy { get; }
		/// <summary>
		/// This is the only setting that can change after construction, and it stays null unless a
		/// caller assigns it.
		/// </summary>
		public TimeSpan? Timeout { get; set; }
	}
}
