/*
 * Marks handler classes for the scan; each created one is disposed with the subscription.
 */
using System;

namespace Plugin.Sdk.Interfaces
{
    public interface IEventsHandler : IDisposable
    {
    }
}
