/*
 * Holds the app-wide theme in a BehaviorSubject that starts at Light. New subscribers to Theme get
 * the current value at once and then every change made through Set.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Weldeza.Core.Desktop.UI
{
    public static class Themes
    {
        private static readonly BehaviorSubject<Mode> currentTheme = new BehaviorSubject<Mode>(Mode.Light);
        public static IObservable<Mode> Theme { get; } = currentTheme.AsObservable();

        public static Mode CurrentTheme
            => currentTheme.Value;

        public static void Set(Mode theme)
        {
            currentTheme.OnNext(theme);
        }

        public enum Mode
        {
            Light,
            Dark
        }
    }
}
