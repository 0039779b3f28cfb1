/*
 * Plays a sound from a URI in a loop and stops it.
 */
using System;

namespace Weldeza.Core.Services
{
    public interface ISoundPlayerService
    {
        void PlayLooping(Uri uri);
        void Stop();
    }
}
