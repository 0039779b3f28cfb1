using System;

namespace Weldeza.Storage.EntityFramework.Models
{
    /// <summary>
    /// Runs an action up to a number of times. The action ends the loop early through
    /// IContext.StopRetrying; an attempt that throws counts as used, and the last one's exception
    /// is rethrown only when asked for.
    /// </summary>
    internal static class Retry
    {
        public interface IContext
        {
            void StopRetrying();
        }

        public static void Action(Action<IContext> action, int maxAttempts, bool rethrowLastFailure)
        {
            var context = new Context();
            for (var attempt = 1; attempt <= maxAttempts && !context.Stopped; attempt++)
            {
                try
                {
                    action(context);
                }
                catch (Exception) when (!rethrowLastFailure || attempt < maxAttempts)
                {
                }
            }
        }

        private sealed class Context : IContext
        {
            public bool Stopped { get; private set; }
            public void StopRetrying() => Stopped = true;
        }
    }
}
