/*
 * Maps each Serilog event to the host log by level. Error and Fatal go to Error with the exception
 * and also to Sentry, and Warning goes to Warn. Everything lower goes to Info, where any attached
 * exception is dropped.
 */
using System;
using Resto.Front.Api;
using Sentry;
using Serilog.Core;
using Serilog.Events;

namespace Plugin.Sdk.Logging
{
    /// <summary>
    /// Writes every event to the host's log and sends errors to Sentry; disposing it flushes Sentry.
    /// </summary>
    internal sealed class HostLogSink : ILogEventSink, IDisposable
    {
        private readonly ILog _log;
        private readonly IDisposable _sentry;

        public HostLogSink(ILog log, IDisposable sentry)
        {
            _log = log;
            _sentry = sentry;
        }

        public void Emit(LogEvent logEvent)
        {
            var message = logEvent.RenderMessage();
            if (logEvent.Level >= LogEventLevel.Error)
            {
                _log.Error(message, logEvent.Exception);
                // With no exception attached, the Sentry event carries only the rendered message.
                SentrySdk.CaptureEvent(new SentryEvent(logEvent.Exception) { Message = message });
            }
            else if (logEvent.Level == LogEventLevel.Warning)
            {
                _log.Warn(message);
            }
            else
            {
                _log.Info(message);
            }
        }

        public void Dispose()
        {
            _sentry.Dispose();
        }
    }
}
