using System.Collections.Concurrent;

namespace GarvoLor.Tests;

/// <summary>
/// Keeps every report at once, from any thread.
/// </summary>
public sealed class Recorder<T> : IProgress<T>
{
    public ConcurrentQueue<T> Items { get; } = new();

    public void Report(T value) => Items.Enqueue(value);
}
