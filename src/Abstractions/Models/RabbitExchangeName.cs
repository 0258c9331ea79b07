/*
 * Wraps an exchange name so it cannot be confused with queue names.
 */
namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models
{
	public readonly struct RabbitExchangeName
	{
        public RabbitExchangeName(string value)
        {
			Value = value;
        }

		public string Value { get; }
	}
}
