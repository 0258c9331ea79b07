/*
 * Lists the two queue kinds a caller can choose between.
 */
namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models
{
	public enum RabbitQueueType
	{
		Classic,
		Quorum
	}
}
