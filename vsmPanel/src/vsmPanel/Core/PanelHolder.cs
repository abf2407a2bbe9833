/*
 * Keeps the panel proxies in creation order and gives each new one the next byte identifier,
 * starting at FirstS101Identifier and rising by one per CreatePanel call. Get, Reset and the
 * empty-GUID check scan that list, and RemovePanel drops an entry without reusing its identifier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Dom;
using vsmPanel.PresentationBinding;

namespace vsmPanel.Core
{
    public class PanelHolder : IEnumerable<PanelProxy>
    {
        public const byte FirstS101Identifier = 1;

        private Kernel _kernel;
        private List<PanelProxy> _panels = new List<PanelProxy>();
        /// <summary>
        /// Byte counter; incrementing past 255 wraps to 0 unless compiled with overflow checking.
        /// </summary>
        private byte _nextS101Identifier = FirstS101Identifier;

        public PanelHolder(Kernel kernel)
        {
			_kernel = kernel;
        }

        public PanelProxy CreatePanel(int panelNumber)
        {
            PanelProxy panel = _kernel.ProxyFactory.CreatePanel(_nextS101Identifier,panelNumber) as PanelProxy;
            _panels.Add(panel);
            _nextS101Identifier++;
			return panel;
        }

        public Panel Get(int s101Identifier)
        {
			// Linear scan; returns null when no panel matches and the first match when several do.
			return _panels.Where(panel => panel.S101Identifier == s101Identifier).FirstOrDefault();
        }

        public void Reset(bool sparePictures=false)
        {
            _panels.ForEach(panel => panel.Reset(sparePictures));
        }

        public bool CheckConfigurationGuidsZero()
        {
            // Also true for an empty list, since All holds vacuously.
            return _panels.All(panel => panel.ConfigurationGuid == Guid.Empty);
        }

        public void RemovePanel(PanelProxy panel)
        {
            _panels.Remove(panel);
        }
        #region IEnumerable<PanelProxy> Members

        public IEnumerator<PanelProxy> GetEnumerator()
        {
            return _panels.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
