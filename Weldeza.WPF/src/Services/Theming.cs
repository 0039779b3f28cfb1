/*
 * Connects the app's theme settings to ModernWpf's ThemeManager. ApplyApplicationTheme maps a
 * UiMode to a ModernWpf application theme and also switches the app's own Themes mode to match.
 * EnsureCorrectAccentColor copies the app's accent color resource into ModernWpf. ThemeChanged
 * reports each change of the theme ModernWpf actually applies.
 */
using ModernWpf;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using Weldeza.Core.Desktop.UI;
using Weldeza.Shared.Extensions;
using Weldeza.Shared.Models.Settings;

namespace Weldeza.WPF.Services
{
    public static class Theming
    {
        public static void EnsureCorrectAccentColor()
        {
            // If there is no Application, the resource is missing, or it is not a Color, null is
            // assigned.
            var accentColor = Application.Current?.TryFindResource("Color.Accent") as Color?;
            ThemeManager.Current.AccentColor = accentColor;
        }

        public static void ApplyApplicationTheme(this UiMode @this)
        {
            ApplicationTheme? getApplicationThemeFromUiMode(UiMode uiMode)
            {
                switch (uiMode)
                {
                    case UiMode.Dark:
                        return ApplicationTheme.Dark;
                    case UiMode.Light:
                        return ApplicationTheme.Light;
                }

                // Any other UiMode yields null. ThemeManager then gets no explicit theme, and
                // Themes.Set below is skipped, leaving the app's own mode unchanged.
                return null;
            }

            var applicationTheme = getApplicationThemeFromUiMode(@this);
            // Compared first so an unchanged theme is not reassigned.
            if (ThemeManager.Current.ApplicationTheme != applicationTheme)
            {
                ThemeManager.Current.ApplicationTheme = applicationTheme;
            }

            if (applicationTheme.HasValue)
            {
                Themes.Set(applicationTheme == ApplicationTheme.Light
                    ? Themes.Mode.Light
                    : Themes.Mode.Dark);
            }
        }

        /// <summary>
        /// The handler is attached for each subscription and detached when that subscription is
        /// disposed. Each event is reduced to a Unit.
        /// </summary>
        public static IObservable<Unit> ThemeChanged { get; } = Observable
            .FromEventPattern<TypedEventHandler<ThemeManager, object>, object>(
                x => ThemeManager.Current.ActualApplicationThemeChanged += x,
                x => ThemeManager.Current.ActualApplicationThemeChanged -= x
            )
            .SelectUnit();
    }
}
