// Stands in for the outside Cyvatra.Libraries.CSharp library (no registry serves it): called members only.
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvatra.Libraries.CSharp.Server.Health.Tools
{
	public enum CyvatraHealthCheckPolicy
	{
		ConsumerAndExchange
	}

	public abstract record CyvatraEndpointCheckResult
	{
		public bool IsSuccessful { get; protected init; }
		public string Endpoint { get; protected init; } = null!;
		public JObject Data { get; protected init; } = null!;
		public Exception? Exception { get; protected init; }

		protected static JToken? Wrap(Exception? exception)
			=> exception == null ? null : new JObject { { "type", exception.GetType().FullName }, { "message", exception.Message } };
	}

	public sealed record CyvatraHealthCheckResult(HealthStatus Status, string Description, Exception? Exception)
	{
		public static explicit operator HealthCheckResult(CyvatraHealthCheckResult result)
			=> new HealthCheckResult(result.Status, result.Description, result.Exception);
	}

	public static class CyvatraHealthCheckPolicy_Extensions
	{
		public static CyvatraHealthCheckResult Process(this CyvatraHealthCheckPolicy policy, IReadOnlyCollection<CyvatraEndpointCheckResult> results, string description)
		{
			Exception[] failures = results.Where(result => !result.IsSuccessful).Select(result => result.Exception!).ToArray();

			HealthStatus status = failures.Length == 0 ? HealthStatus.Healthy
				: failures.Length < results.Count ? HealthStatus.Degraded
				: HealthStatus.Unhealthy;

			return new CyvatraHealthCheckResult(status, description, failures.Length == 0 ? null : new AggregateException(failures));
		}
	}
}
