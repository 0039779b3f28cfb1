using System;
using System.Windows;
using System.Windows.Media;
using Weldeza.Core.Services;

namespace Weldeza.WPF.Services
{
    /// <summary>
    /// Plays one sound over and over until stopped; the player lives on the UI thread.
    /// </summary>
    public sealed class SoundPlayerService : ISoundPlayerService
    {
        private MediaPlayer player;

        public void PlayLooping(Uri uri)
            => onUiThread(() =>
            {
                stop();
                player = new MediaPlayer();
                player.MediaEnded += (_, _) =>
                {
                    player.Position = TimeSpan.Zero;
                    player.Play();
                };
                player.Open(uri);
                player.Play();
            });

        public void Stop()
            => onUiThread(stop);

        private void stop()
        {
            player?.Stop();
            player?.Close();
            player = null;
        }

        private static void onUiThread(Action action)
            => Application.Current.Dispatcher.Invoke(action);
    }
}
