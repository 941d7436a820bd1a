// Stand-in for the Facebook SDK for Unity: initialises, calls back, and writes a line for each
// app activation instead of reaching Facebook. See README.md.
using System;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Action onInitComplete)
        {
            IsInitialized = true;
            Console.WriteLine("Facebook: initialized");
            onInitComplete();
        }

        public static void ActivateApp()
        {
            Console.WriteLine("Facebook: app activated");
        }
    }
}
