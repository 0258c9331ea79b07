/*
 * Result of one endpoint probe. It counts as successful when no exception is given, and it also
 * stores the endpoint, an availability flag and the wrapped exception as JSON data.
 */
using Cyvatra.Libraries.CSharp.Server.Health.Tools;
using Newtonsoft.Json.Linq;
using RabbitMQ.Client;
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations.HealthChecks.Models
{
	internal sealed record RabbitCheckResult: CyvatraEndpointCheckResult
	{
		internal RabbitCheckResult(AmqpTcpEndpoint endpoint, Exception? exception = null)
		{
			IsSuccessful = exception == null;

			Endpoint = endpoint.ToString();
			Data = new JObject
			{
				{ "is_available", IsSuccessful },
				{ "exception", Wrap(exception) }
			};
			Exception = exception;
		}
	}
}
