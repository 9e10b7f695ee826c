// Plain stand-in of Office core (Microsoft.Office.Core) for running the add-in without its host.
// The interfaces the add-in uses (IRibbonExtensibility, IRibbonUI, IRibbonControl, LanguageSettings, IMsoContactCard)
// come from the first-commit file linked into this assembly; this file adds the base interface that file uses and
// does not declare, plus two small host-side objects a host hands to the add-in's ribbon.
using System;
using System.Collections.Generic;

namespace Microsoft.Office.Core
{
    /// <summary>Base of LanguageSettings and IMsoContactCard in the linked file; it has no members here.</summary>
    public interface _IMsoDispObj
    {
    }

    /// <summary>
    /// Host side: the ribbon object Office hands to the add-in's ribbon load callback. Invalidate and
    /// InvalidateControl only record the call, so a test can see what the add-in asked to refresh.
    /// </summary>
    public class RibbonUI : IRibbonUI
    {
        private readonly List<string> _invalidated = new List<string>();

        /// <summary>Number of Invalidate() calls.</summary>
        public int InvalidateCount { get; private set; }

        /// <summary>Control ids passed to InvalidateControl, in call order.</summary>
        public IReadOnlyList<string> InvalidatedControls => _invalidated;

        public void Invalidate() => InvalidateCount++;

        public void InvalidateControl(string ControlID) => _invalidated.Add(ControlID);
    }

    /// <summary>Host side: the control Office passes to a ribbon callback; Context is the Explorer or Inspector.</summary>
    public class RibbonControl : IRibbonControl
    {
        public RibbonControl(string id, object context)
        {
            Id = id;
            Context = context;
        }

        /// <summary>The id of the control in the ribbon XML (not part of the linked IRibbonControl).</summary>
        public string Id { get; }

        public object Context { get; }
    }
}
