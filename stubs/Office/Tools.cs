// Stand-in for the VSTO runtime (Microsoft.Office.Tools): the add-in base class, the application
// factory and the ribbon types, only as far as the add-in and the stand-in Word window use them.
// The host starts an add-in through IStartup, in the order VSTO does: Initialize, the ribbons,
// FinishInitialization (Startup); OnShutdown when it closes.
using System;
using System.Collections.Generic;
using Microsoft.Office.Tools.Ribbon;

namespace Microsoft.Office.Tools
{
    /// <summary>What the host calls on an add-in it loads.</summary>
    public interface IStartup
    {
        void Initialize();
        IRibbonExtension[] CreateRibbonObjects();
        void FinishInitialization();
        void OnShutdown();
    }

    public abstract class AddInBase : IStartup
    {
        private readonly Word.ApplicationFactory _factory;

        protected AddInBase(Word.ApplicationFactory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
        {
            _factory = factory;
        }

        public event EventHandler Startup;
        public event EventHandler Shutdown;

        protected virtual void Initialize() { }
        protected virtual void FinishInitialization() { }
        protected virtual IRibbonExtension[] CreateRibbonObjects() => new IRibbonExtension[0];
        protected virtual void OnStartup() => Startup?.Invoke(this, EventArgs.Empty);
        protected virtual void OnShutdown() => Shutdown?.Invoke(this, EventArgs.Empty);

        /// <summary>The host's object by name; the stand-in host has only its Application.</summary>
        protected T GetHostItem<T>(Type type, string primaryCookie) => (T)(object)_factory.Application;

        void IStartup.Initialize() => Initialize();
        IRibbonExtension[] IStartup.CreateRibbonObjects() => CreateRibbonObjects();
        void IStartup.FinishInitialization() => FinishInitialization();
        void IStartup.OnShutdown() => OnShutdown();
    }
}

namespace Microsoft.Office.Tools.Word
{
    public class ApplicationFactory
    {
        public ApplicationFactory(Microsoft.Office.Interop.Word.Application application) { Application = application; }
        internal Microsoft.Office.Interop.Word.Application Application { get; }
        public RibbonFactory GetRibbonFactory() => new RibbonFactory();
    }
}

namespace Microsoft.Office.Tools.Ribbon
{
    public interface IRibbonExtension { }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();
        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();
        public RibbonButton CreateRibbonButton() => new RibbonButton();
    }

    public abstract class RibbonCollectionBase
    {
        protected RibbonCollectionBase(RibbonFactory factory) { }
    }

    public class RibbonBase : IRibbonExtension, IDisposable
    {
        public RibbonBase(RibbonFactory factory) { Factory = factory; }
        public RibbonFactory Factory { get; }
        public string Name { get; set; }
        public string RibbonType { get; set; }
        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }

    public class RibbonTab
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public IList<RibbonButton> Items { get; } = new List<RibbonButton>();
    }

    public class RibbonControlEventArgs : EventArgs { }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonButton
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public event RibbonControlEventHandler Click;
        /// <summary>What the host does when the user clicks the button.</summary>
        public void PerformClick() => Click?.Invoke(this, new RibbonControlEventArgs());
    }
}
