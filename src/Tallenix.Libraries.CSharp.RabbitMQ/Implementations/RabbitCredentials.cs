/*
 * Splits a connection string into username, password and the broker endpoint list.
 */
using System;
using RabbitMQ.Client;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal sealed class RabbitCredentials
{
    private RabbitCredentials()
    {
    }

    internal string Username { get; set; }
    internal string Password { get; set; }
    internal AmqpTcpEndpoint[] AmqpTcpEndpoints { get; set; }

    internal static RabbitCredentials Parse(string connectionString)
    {
        try
        {
            var hostPortionSeparator = connectionString.Split("@");
            var userPasswordSeparator = hostPortionSeparator[0].Split("//");
            var credentials = userPasswordSeparator[1].Split(":");

            return new RabbitCredentials
            {
                Username = credentials[0],
                Password = credentials[1],
                AmqpTcpEndpoints = AmqpTcpEndpoint.ParseMultiple(hostPortionSeparator[1])
            };
        }
        catch (Exception e)
        {
            throw new ArgumentException("Bad RabbitMQ connection string.", nameof(connectionString), e);
        }
    }
}
