/*
 * Exposes the reminder service's Trigger stream unchanged, one DateTimeOffset per emission.
 */
using System;
using Weldeza.Core.Services;
using Weldeza.Shared.Logging;

namespace Weldeza.Core.Interactors
{
    public sealed class ObserveRemindersInteractor : InteractorBase<IObservable<DateTimeOffset>>
    {
        private readonly IReminderService reminderService;

        public ObserveRemindersInteractor(ILog log, IReminderService reminderService)
            : base(log)
        {
            this.reminderService = reminderService;
        }

        /// <summary>
        /// No operators are added, so timing, repetition and completion all come from the reminder
        /// service.
        /// </summary>
        protected override IObservable<DateTimeOffset> ExecuteInteractor()
            => reminderService.Trigger;
    }
}
