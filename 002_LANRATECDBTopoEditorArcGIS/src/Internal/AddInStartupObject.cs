using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using ESRI.ArcGIS.Desktop.AddIns;
using System.Diagnostics;

namespace LANRATEC.DBTopo.EditorArcGIS.Internal
{
    /// <summary>
    /// Entry point the host creates. The first instance becomes the process-wide holder of all
    /// hooks.
    /// </summary>
    [StartupObjectAttribute()]
    [DebuggerNonUserCode]
    public sealed class AddInStartupObject : AddInEntryPoint
    {
        private static AddInStartupObject _sAddInHostManager;
        private List<object> m_addinHooks = null;
        [EditorBrowsable(EditorBrowsableState.Never)]
        public AddInStartupObject()
        {
        }
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override bool Initialize(object hook)
        {
            // Only the first instance registers itself and returns true. Later instances add their
            // hook to its list, skipping duplicates, and return false.
            bool first = (_sAddInHostManager == null);
            if (first)
            {
                _sAddInHostManager = this;
                m_addinHooks = new List<object>();
                m_addinHooks.Add(hook);
            }
            else if(!_sAddInHostManager.m_addinHooks.Contains(hook)) 
                _sAddInHostManager.m_addinHooks.Add(hook);
            return first;
        }
        
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override void Shutdown()
        {
            // After shutdown, GetHook and GetThis return null.
            _sAddInHostManager = null;
            m_addinHooks = null;
        }

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static T GetHook<T>() where T : class
        {
            if (_sAddInHostManager != null)
            {
                foreach (object hook in _sAddInHostManager.m_addinHooks)
                {
                    // Returns the first hook of type T, in registration order.
                    if (hook is T)
                        return hook as T;
                }
            }
            return null;
        }

        public static AddInStartupObject GetThis()
        {
            return _sAddInHostManager;
        }

    }
}
