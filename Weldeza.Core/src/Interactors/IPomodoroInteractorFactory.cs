/*
 * One interactor yielding an observable stream of Pomodoro notification messages.
 */
using System;
using Weldeza.Core.Services;

namespace Weldeza.Core.Interactors;

public interface IPomodoroInteractorFactory
{
    IInteractor<IObservable<PomodoroNotificationMessage>> Notification();
}
