/*
 * Panel whose content is a single resource text label, with no controls or behavior of its own.
 */
using WelviMex.Common;
using Eto.Drawing;
using Eto.Forms;

namespace WelviMex.Profiler
{
  public class PanelPhoto : ProfilerPanel
  {

    public PanelPhoto(FormEtoProfiler parent) : base(parent)
    {
      InitializeComponent();

    }

    private void InitializeComponent()
    {
      var content = new StackLayout
      {
        Items =
        {
          Resources.Lab_PanPhoto
        }
      };
      Content = content;
    }

  }
}
