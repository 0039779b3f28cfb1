/*
 * Small pure helpers meant to be passed as delegates, such as identity, boolean combinators, no-op
 * actions and pickers that return one of two arguments.
 */
using System;

namespace Weldeza.Shared.Extensions
{
    public static class CommonFunctions
    {
        public static T Identity<T>(T x) => x;

        public static bool And(bool x, bool y) => x && y;

        public static bool Or(bool x, bool y) => x || y;

        public static bool Invert(bool x) => !x;

        public static bool NotNull(object obj) => obj != null;

        public static void DoNothing<T>(T a) { }

        public static void DoNothing() { }

        /// <summary>
        /// The other argument is ignored entirely, so First(3, "x") returns 3.
        /// </summary>
        public static T1 First<T1, T2>(T1 result, T2 a) => result;

        public static T2 Second<T1, T2>(T1 a, T2 result) => result;

        /// <summary>
        /// Throws NullReferenceException when text is null.
        /// </summary>
        public static string Trim(string text) => text.Trim();

        public static bool AlwaysTrue<T>(T a) => true;

        public static bool IsTrue(bool value) => value;

        public static bool IsFalse(bool value) => !value;
    }
}
