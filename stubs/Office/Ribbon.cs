// Stand-in for the VSTO ribbon: tabs, groups and buttons built by a ribbon's designer code, with
// Load and Click raised by the host.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Tools.Ribbon
{
    /// <summary>
    /// Imitates the VSTO ribbon types as plain classes and lists, but nothing is drawn in Word's
    /// UI, so Load fires only through OnLoad and Click only through PerformClick, where in VSTO
    /// Office raises both.
    /// </summary>
    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonBase
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
        }

        public RibbonFactory Factory { get; }

        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public event RibbonUIEventHandler Load;

        /// <summary>Raises Load (the host's part).</summary>
        public void OnLoad()
        {
            Load?.Invoke(this, new RibbonUIEventArgs());
        }
    }

    public class RibbonFactory
    {
        public RibbonTab CreateRibbonTab() => new RibbonTab();

        public RibbonGroup CreateRibbonGroup() => new RibbonGroup();

        public RibbonButton CreateRibbonButton() => new RibbonButton();
    }

    public class RibbonTab
    {
        public string Label { get; set; }

        public string Name { get; set; }

        public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup
    {
        public string Label { get; set; }

        public string Name { get; set; }

        public List<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonControl
    {
        public string Label { get; set; }

        public string Name { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public event RibbonControlEventHandler Click;

        /// <summary>Raises Click (the host's part).</summary>
        public void PerformClick()
        {
            Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }
}
