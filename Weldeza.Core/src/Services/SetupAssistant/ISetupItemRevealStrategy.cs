/*
 * Pairs a setup assistant item type with an observable of whether it can be revealed.
 */
using System;
using Weldeza.Shared.Models.SetupAssistant;

namespace Weldeza.Core.Services.SetupAssistant
{
    public interface ISetupItemRevealStrategy
    {
        SetupAssistantItemType ItemType { get; }
        IObservable<bool> CanReveal { get; }
    }
}
