/*
 * Wraps a queue name so it cannot be confused with exchange names.
 */
namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models
{
    public readonly struct RabbitQueueName
    {
        public RabbitQueueName(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
