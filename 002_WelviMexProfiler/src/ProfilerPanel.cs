/*
 * Base panel that stores its owning form and reads the view model through it on every access, so
 * the current Vm is always used.
 */
using AppKit;
using Eto.Drawing;
using Eto.Forms;

namespace WelviMex.Profiler
{
	public class ProfilerPanel : Panel
	{
        public ProfilerPanel(FormEtoProfiler parent)
        {
            FormProfiler = parent;
        }

        protected FormEtoProfilerViewModel VM
        {
            get => FormProfiler.Vm;
        }
        protected FormEtoProfiler FormProfiler { get => parent; set => parent = value; }

        private FormEtoProfiler parent;
    }
}
