using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Abstractions
{
	public interface IRabbitContextFactory
	{
		IRabbitContext Create(string name);
		IRabbitContext Create(RabbitConnectionSettings settings);
	}
}
