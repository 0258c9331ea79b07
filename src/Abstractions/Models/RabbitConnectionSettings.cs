/*
 * Connection options. Prefix and Delimiter build queue names, and a blank Prefix leaves names
 * unchanged; RoutingKey is used whenever a queue is bound.
 */
using System;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models
{
	public class RabbitConnectionSettings
	{
		public string ConnectionString { get; set; } = null!;

		public string VirtualHost { get; set; } = "/";

		public string? Prefix { get; set; }
		
		public string Delimiter { get; set; } = "_";

		public string RoutingKey { get; set; } = null!;

		public int ConsumerConcurrency { get; set; } = 1;

		public TimeSpan? MessageExpiration { get; set; }
		public TimeSpan RecoveryInterval { get; set; }
	}
}
