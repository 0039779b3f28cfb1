using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Xunit;

namespace Weldeza.Tests
{
    public class FodyWeavingTests
    {
        private class WovenViewModel : ReactiveObject
        {
            /// <summary>
            /// ToPropertyEx feeds the helper behind the woven Greeting getter, so the property
            /// reads whatever the observable last pushed.
            /// </summary>
            public WovenViewModel(IObservable<string> greeting)
                => greeting.ToPropertyEx(this, vm => vm.Greeting);

            [Reactive] public int Count { get; set; }

            [ObservableAsProperty] public string Greeting { get; }
        }

        [Fact]
        public void ReactivePropertyReachesWhenAnyValueAndObservableAsPropertyReadsTheHelper()
        {
            var greeting = new BehaviorSubject<string>("hello");
            var viewModel = new WovenViewModel(greeting);
            var counts = new List<int>();
            var greetings = new List<string>();
            viewModel.WhenAnyValue(vm => vm.Count).Subscribe(counts.Add);
            viewModel.WhenAnyValue(vm => vm.Greeting).Subscribe(greetings.Add);

            viewModel.Count = 1;
            // Assigning the value Count already holds raises no change, so counts gets 0, 1, 2
            // with no second 1.
            viewModel.Count = 1;
            viewModel.Count = 2;
            greeting.OnNext("bye");

            // The leading 0 is the value WhenAnyValue emits on subscribe, before any assignment.
            Assert.Equal(new[] { 0, 1, 2 }, counts);
            Assert.Equal(new[] { "hello", "bye" }, greetings);
            Assert.Equal("bye", viewModel.Greeting);
        }
    }
}
