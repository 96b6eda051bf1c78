// Shared set-up: a fresh host (clock, window, message boxes) and an editor that records its calls.
using System;
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.X3.PluginInterfaces;
using SilverlightStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class FakeEditor : IX3Editor
    {
        public readonly List<string> Calls = new List<string>();

        public string GetFontFamilyStringWithFallbacks(string family) { return family; }
    }

    public abstract class Stage : IDisposable
    {
        protected readonly List<string> Output = new List<string>();
        protected readonly FakeEditor Editor = new FakeEditor();

        protected Stage()
        {
            Clock.Reset();
            Plugin.OutOfBrowser = true;
            Report.Output = Output.Add;
            new Application();
            Lego.Obladex.Prototypes.SL.MenuWheel.Common.TextManipulation.X3Editor = Editor;
        }

        protected static T Show<T>(T element) where T : UIElement
        {
            Screen.Attach(element);
            Clock.Run();
            return element;
        }

        public void Dispose()
        {
            Assert.Empty(Report.Errors);
            Report.Output = text => Console.WriteLine(text);
        }
    }
}
