/*
 * Caches one context per settings name, reading that name's settings from the options monitor, and
 * builds ad hoc contexts for explicit settings. Contexts it returns are kept in one concurrent
 * dictionary, and disposing the factory disposes them all.
 */
using System;
using System.Collections.Concurrent;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions;
using Tallenix.Libraries.CSharp.RabbitMQ.Abstractions.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Tallenix.Libraries.CSharp.RabbitMQ.Implementations;

internal sealed class RabbitContextFactory : IRabbitContextFactory, IDisposable
{
    private readonly IOptionsMonitor<RabbitConnectionSettings> _monitor;
    private readonly IServiceProvider _provider;
    private readonly ConcurrentDictionary<string, IRabbitContext> _contexts;

    private bool _isDisposed;

    public static string DefaultName => "default";

    public RabbitContextFactory(IOptionsMonitor<RabbitConnectionSettings> monitor, IServiceProvider provider)
    {
        _monitor = monitor;
        _provider = provider;
        _contexts = new ConcurrentDictionary<string, IRabbitContext>();

        _isDisposed = false;
    }

    ~RabbitContextFactory()
    {
        Dispose(disposing: false);
    }

    IRabbitContext IRabbitContextFactory.Create(string name)
    {
        // The same name returns the cached context on later calls, so settings changes the monitor
        // sees afterwards do not reach an already created context.
        return _contexts.GetOrAdd(name, _ => Create(name));
    }

    IRabbitContext IRabbitContextFactory.Create(RabbitConnectionSettings settings)
    {
        var context = Create(settings);
        // A fresh GUID key means this adds and returns the new context; the key exists only so
        // Dispose reaches it.
        return _contexts.GetOrAdd($"{Guid.NewGuid()}", context);
    }

    void IDisposable.Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only an explicit Dispose disposes the contexts; the finalizer path just marks the factory
    /// disposed.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        if (disposing)
        {
            if (_contexts is not null)
                foreach (var context in _contexts.Values)
                {
                    if (context is null)
                        continue;

                    context.Dispose();
                }
        }

        _isDisposed = true;
    }

    private IRabbitContext Create(string name)
    {
        var settings = _monitor.Get(name);
        return Create(settings);
    }
    
    private IRabbitContext Create(RabbitConnectionSettings settings)
    {
        var converter = _provider.GetService<IRabbitMessagesConverter>()!;

        return new RabbitContext(settings, converter, _provider);
    }
}
