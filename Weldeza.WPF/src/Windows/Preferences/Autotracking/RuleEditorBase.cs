/*
 * Base for per-type rule editors: subclasses call UpdateFormattedText after changing the rule, and
 * FormattedTextUpdated relays it to listeners.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace Weldeza.WPF.Windows.Preferences.Autotracking;

public class RuleEditorBase<TViewModel> : ReactiveUserControl<TViewModel>, IRuleEditorBase where TViewModel : class
{
    private readonly Subject<Unit> formattedTextUpdated = new();

    public IObservable<Unit> FormattedTextUpdated { get; }

    public RuleEditorBase()
    {
        // AsObservable hides the subject, so listeners cannot push signals.
        FormattedTextUpdated = formattedTextUpdated.AsObservable();
    }

    protected void UpdateFormattedText()
    {
        formattedTextUpdated.OnNext(Unit.Default);
    }
}
